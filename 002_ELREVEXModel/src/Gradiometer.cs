/*
 * Specialises Mag as a gradiometer by adding a Heading dependency property, which defaults to NaN
 * until the first reading arrives. Each reading first goes through the Mag update, then pitch,
 * roll and heading are copied from it.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using Unity;

namespace ELREVEX.Model
{
    public class Gradiometer : Mag, IGradiometer
    {
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(nameof(Heading), typeof(double), typeof(Gradiometer), new FrameworkPropertyMetadata(double.NaN));

        #region Constructor and Initialization

        private Gradiometer() : base()
        {
            // so this cannot be instantiated by other code - use the next constructor
        }

        /// <summary>
        /// Name is set after the Mag constructor has run, so it replaces whatever the base
        /// assigned.
        /// </summary>
        public Gradiometer(IUnityContainer container, IEventAggregator eventAggregator, ISyncMaster syncmaster) : base(container, eventAggregator, syncmaster)
        {
            Name = "Gradiometer";
        }

        public double Heading
        {
            get { return (double)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        public override void UpdateProperties(MagReadingVO magReading)
        {
            base.UpdateProperties(magReading);

            // Pitch and Roll come from this reading only when the structure has no vector
            // magnetometer; the Heading assignment after the block runs in both cases.
            if (!Structure.HasVectorMag)
            {
                Pitch = magReading.Pitch;
                Roll = magReading.Roll;
                Heading = magReading.Heading;
            }

            Heading = magReading.Heading;
        }
        #endregion Constructor
    }
}
