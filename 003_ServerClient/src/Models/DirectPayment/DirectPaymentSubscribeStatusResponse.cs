/*
 * Empty response record marked for data-contract serialization that adds no members beyond
 * ServerResponse.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models.DirectPayment;
[DataContract]
public record DirectPaymentSubscribeStatusResponse() : ServerResponse;
