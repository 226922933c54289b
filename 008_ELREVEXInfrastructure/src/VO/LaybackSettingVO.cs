/*
 * Plain layback distance and offset with the time they changed.
 */
using System;

namespace ELREVEX.Infrastructure.VO
{
    public class LaybackSettingVO
    {
        public DateTime TimeChanged;
        public double Distance;
        public double Offset;
    }
}
