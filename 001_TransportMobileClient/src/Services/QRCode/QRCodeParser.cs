/*
 * Parses a route QR code given as a URI. It reads the query string, requires the carrier id "c"
 * and route id "m" as integers and the vehicle id "v" as text, and returns them as a RouteQr. Any
 * missing, empty or non-numeric value raises QRCodeParserException.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace TransportMobileClient.Services.QRCode
{
    [Serializable]
    public class QRCodeParserException : Exception
    {
        public QRCodeParserException() { }
        public QRCodeParserException(string message) : base(message) { }
        public QRCodeParserException(string message, Exception inner) : base(message, inner) { }

        protected QRCodeParserException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    /*
        Данные, закодированные в QR-код:
            - c= Идентификатор перевозчика
            - m= Идентификатор маршрута
            - v= Идентификатор транспортного средства
    */
    public class QRCodeParser
    {
        public RouteQr Parse(string qrCode)
        {
            // A string that is not an absolute URI makes the Uri constructor throw
            // UriFormatException, not QRCodeParserException.
            var uri = new Uri(qrCode);
            var query = HttpUtility.ParseQueryString(uri.Query);

            int carrierId = ParseRequiredParameterAsInt(query, "c");
            int routeId = ParseRequiredParameterAsInt(query, "m");
            string vehicleId = GetRequiredParameter(query, "v");


            return new RouteQr(carrierId, routeId, vehicleId);
        }
        private static int ParseRequiredParameterAsInt(NameValueCollection query, string keyName)
        {
            // The value is trimmed before parsing, so "?c= 12&m=5&v=A1" gives 12 and 5. "m=5x"
            // fails TryParse and throws.
            if (!int.TryParse(GetRequiredParameter(query, keyName), out int result))
            {
                throw new QRCodeParserException($"Не удалось разобрать параметр {keyName} как число");
            }
            return result;
        }
        private static string GetRequiredParameter(NameValueCollection query, string keyName)
        {
            string result = query.Get(keyName);
            if (string.IsNullOrEmpty(result))
            {
                throw new QRCodeParserException($"В QR-коде отсутствует обязательный параметр {keyName}");
            }
            // Emptiness is checked before trimming, so a value made only of spaces passes the
            // check and comes back as an empty string.
            return result.Trim();
        }
    }

    /// <summary>
    /// The parser never fills VehicleType or LicensePlate, so they stay null.
    /// </summary>
    public record RouteQr(int CarrierId, int RouteId, string VehicleId, int? VehicleType = null, string LicensePlate = null);
}
