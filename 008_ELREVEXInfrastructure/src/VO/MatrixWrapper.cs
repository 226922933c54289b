/*
 * Serializable matrix that holds Rows, Cols and all elements in one flat array.
 */
namespace ELREVEX.Infrastructure.VO;

[Serializable]
public class MatrixWrapper<T>
{
    public int Rows { get; set; }

    public int Cols { get; set; }

    public T[] Data { get; set; }
}
