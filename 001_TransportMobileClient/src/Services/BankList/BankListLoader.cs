/*
 * Loads the bundled bank list JSON resource on a background task and turns it into view models. It
 * keeps only the first entry for each schema value and numbers the kept banks from 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Threading.Tasks;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Services.BankList
{
    public class BankListLoader : IBankListLoader
    {
        public Task<List<BankVM>> Load()
        {
            return Task.Run(() =>
            {
                var dtoList = Deserialize(TransportMobileClient.Utils.ResourceHelper.GetResourceUtf8(typeof(BankListLoader), "c2bmembers.json"));

                var list = new List<BankVM>();
                // Tracks the schemas already seen. HashSet.Add returns false for a repeat, so a
                // later entry with the same schema is dropped.
                var hash = new HashSet<string>();
                foreach (var dto in dtoList.Dictionary)
                {
                    if (hash.Add(dto.Schema))
                    {
                        // The id is the position among kept banks. After two unique entries the
                        // next kept one gets 3, even if duplicates came between.
                        list.Add(new BankVM(list.Count + 1, dto.BankName, dto.Schema));
                    }
                }
                return list;
            });
        }


        private static RootDto Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<RootDto>(json, new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver()
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            });
        }


        private record RootDto(List<RootDto.Item> Dictionary)
        {
            public record Item(string BankName, string Schema);
        }
    }
}
