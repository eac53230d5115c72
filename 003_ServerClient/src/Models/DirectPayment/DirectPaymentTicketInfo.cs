/*
 * Holds two string ids, one for a picture and one for its color.
 */
namespace Server.Client.Models.DirectPayment;
public class DirectPaymentTicketInfo {
    public string PictureId { get; set; }

    public string PictureColorId { get; set; }
}
