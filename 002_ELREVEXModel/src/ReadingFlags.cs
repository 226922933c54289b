/*
 * Integer status codes for a reading: zero is ok, one is error.
 */
namespace ELREVEX.Model;

public class ReadingFlags
{
    public static int Ok = 0;
    public static int Error = 1;
}
