namespace TransportMobileClient.Services.Workers
{
    /// <summary>
    /// Функциональность BackgroundTaskManagerActor +
    /// Возможность Pause &amp; Resume
    /// </summary>
    public interface IBackgroundTaskManagerActor
    {
        /// <summary>
        /// All four calls here are void, so unlike the server worker, none of them can be awaited.
        /// </summary>
        void Start();
        void Stop();
        void Pause();
        void Resume();
    }
}
