namespace Server.Client.Models
{
    /// <summary>
    /// Способ пополнения 
    /// </summary>
    public static class ReplenishmentSource
    {
        /// <summary>
        /// Картой
        /// </summary>
        public static readonly int Card = 1;

        /// <summary>
        /// По СБП
        /// </summary>
        public static readonly int SBP = 2;
    }
}
