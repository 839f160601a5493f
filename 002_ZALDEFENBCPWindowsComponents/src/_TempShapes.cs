// TEMPORARY placeholder (issue 6): delete when Line/Rect/RoundRect/Circle/Polygon exist.
namespace ZALDEFEN.BCP.Windows.Components
{
    class Line : Figure { } class Rect : Figure { } class RoundRect : Figure { } class Circle : Figure { } class Polygon : Figure { }
}
