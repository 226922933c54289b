/*
 * Base progress payload with a description, a percent value and cancelled and completed flags.
 * Export and file-import events publish it or a subclass of it.
 */
namespace ELREVEX.Infrastructure.Events
{
	public class ProgressEventArgs
	{
		public ProgressEventArgs() { }
        public ProgressEventArgs(double percent)
        {
            this.Percent = percent;
            this.Cancelled = false;
            this.Completed = false;
        }
        /// <summary>
        /// Completed is derived from an exact comparison with 100, so 100.0 marks completion but
        /// 99.999 does not.
        /// </summary>
        public ProgressEventArgs(string description, double percent)
		{
			this.Description = description;
			this.Percent = percent;
			this.Cancelled = false;
			this.Completed = percent == 100;
		}

		public string Description { get; set; }
		public double Percent { get; set; }
		public bool Cancelled { get; set; }
		public bool Completed { get; set; }
	}
}
