/*
 * Orders layback changes by ChangeTime and places null entries before non-null ones. The same
 * reference, or two nulls, compare as equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.VO;

public class LaybackChangeComparer : IComparer<LaybackChangeVO>
{
    public int Compare(LaybackChangeVO x, LaybackChangeVO y)
    {
        if (ReferenceEquals(x, y)) return 0;
        if (ReferenceEquals(null, y)) return 1;
        if (ReferenceEquals(null, x)) return -1;
        return x.ChangeTime.CompareTo(y.ChangeTime);
    }
}
