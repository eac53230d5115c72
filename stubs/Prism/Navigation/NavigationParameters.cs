// Stand-in for Prism (Prism.Navigation), written for this project from its callers; not the maker's code.
using System.Collections.Generic;
using Prism.Common;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// Unlike Prism's, this stub has no constructor that parses a query string.
    /// </summary>
    public class NavigationParameters : ParametersBase, INavigationParameters
    {
    }

    public interface INavigationResult
    {
        bool Success { get; }

        System.Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public System.Exception Exception { get; set; }
    }
}
