// TEMPORARY placeholder (issue 7): delete when the code figures exist.
namespace ZALDEFEN.BCP.Windows.Components
{
    class Barcode : Figure { } class DataCode : Figure { } class Pdf417 : Figure { } class QRCode : Figure { } class PostCode : Figure { }
    class MaxiCode : Figure { } class Rss14 : Figure { } class Aztec : Figure { }
}
