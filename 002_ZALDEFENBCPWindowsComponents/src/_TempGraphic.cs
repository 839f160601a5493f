// TEMPORARY placeholder (issue 8): delete when Graphic and Rfid exist.
namespace ZALDEFEN.BCP.Windows.Components
{
    class Graphic : Figure { } class Rfid : Figure { }
}
