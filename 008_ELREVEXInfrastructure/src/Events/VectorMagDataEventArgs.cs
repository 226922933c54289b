/*
 * A payload that wraps a single VectorMagReadingVO.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Events
{
public class VectorMagDataEventArgs
{
    public VectorMagReadingVO VectorMagReading;

    public VectorMagDataEventArgs(VectorMagReadingVO vectorMagReading)
    {
        VectorMagReading = vectorMagReading;
    }
}
}
