/*
 * Controls a background worker. Start and Resume are synchronous, while Stop and Pause are
 * awaitable.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.Services.Workers
{
  public interface IBackgroundServerWorker
  {
    void Start();
    Task Stop();
    Task Pause();
    void Resume();
  }
}
