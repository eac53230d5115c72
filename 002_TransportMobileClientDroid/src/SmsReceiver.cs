#pragma warning disable 1591

namespace TransportMobileClient.Droid
{
	/// <summary>
	///  A BroadcastReceiver that publishes received SMS messages as application events.
	/// </summary>
    public class SmsReceiver : Android.Content.BroadcastReceiver
    {
        private readonly TransportMobileClient.Events.IEvents _events;

        public SmsReceiver(TransportMobileClient.Events.IEvents events)
        {
            _events = events;
        }

        /// <summary>
        /// The broadcast action this receiver handles.
        /// </summary>
        public const string IntentAction = Android.Provider.Telephony.Sms.Intents.SmsReceivedAction;

        /// <summary>
        /// Called when the BroadcastReceiver is receiving an Intent broadcast.
        /// </summary>
        /// <param name="context">
        ///  The Context in which the receiver is running
        /// </param>
        /// <param name="intent">
        ///  The Intent being received.
        /// </param>
        public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
        {
            if (intent.Action != IntentAction)
                return;

            foreach (Android.Telephony.SmsMessage message in Android.Provider.Telephony.Sms.Intents.GetMessagesFromIntent(intent))
            {
                _events.Publish(new TransportMobileClient.Events.SmsReceivedEvent(message.MessageBody, message.OriginatingAddress, message.ServiceCenterAddress));
            }
        }
    }
}
#pragma warning restore 1591
