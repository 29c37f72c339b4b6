/*
 * Read-only point contract that exposes X and Y coordinates as doubles.
 */
namespace ZENVOLIN.ZENMEREN.Domain
{
    public interface IPoint
    {
        double X { get; }
        double Y { get;  }
    }
}
