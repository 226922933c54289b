/*
 * Holds named sets of horizontal, vertical and longitudinal wing spans, with static preset lists
 * built lazily and cached. SeaQuestPresets holds three current presets. Presets copies those and
 * adds the SeaQuest 2 preset and five obsolete entries. ActivePresets keeps only the non-obsolete
 * ones. The two default presets are single shared instances that appear in several lists, so
 * changing one is seen everywhere it appears.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ELREVEX.Infrastructure.Annotations;

namespace ELREVEX.Infrastructure.Mag
{
    [DebuggerDisplay("{Name}")]
    public class WingSpans
    {
        private static List<WingSpans> presets;
        private static List<WingSpans> activePresets;
        private static List<WingSpans> _seaQuestPresets;

        public WingSpans(string name, string description, double h, double v, double l, bool isObsolete = false)
        {
            Name = name;
            Description = description;
            HorizontalSpan = h;
            VerticalSpan = v;
            LongitudinalSpan = l;
            IsObsolete = isObsolete;
        }

        public string Name { get; set; }
        public string Description { get; set; }

        public double HorizontalSpan { get; set; }
        public double VerticalSpan { get; set; }
        public double LongitudinalSpan { get; set; }
        public bool IsObsolete { get; set; }

        public static List<WingSpans> Presets
        {
            // The first read builds and caches the list. Assigning null makes the next read
            // rebuild it.
            get => presets ?? (presets = GetPresets());
            set => presets = value;
        }
        
        public static List<WingSpans> ActivePresets
        {
            // This calls GetPresets, not Presets, so a list assigned to Presets does not affect
            // it. The result is Standard, Short, Large and SQ-2.
            get => activePresets ?? (activePresets = GetPresets().Where(ws => !ws.IsObsolete).ToList());
            set => activePresets = value;
        }

        public static WingSpans DefaultSeaQuest2Preset { get; } = new WingSpans("SQ-2", "SeaQuest 2 wings", 1.5, .75, 0.81);

        /// <summary>
        /// A new list is built on each read, so changes to it are not kept.
        /// </summary>
        public static List<WingSpans> SeaQuest2Presets => new List<WingSpans> { DefaultSeaQuest2Preset };
        
        public static WingSpans DefaultSeaQuestPreset { get; } = new WingSpans("Standard", "Standard wings", 1.5, 0.75, 1.2);

        public static List<WingSpans> SeaQuestPresets
        {
            get
            {
                // The list is built once; GetPresets copies it, so adding to Presets leaves this
                // list alone.
                if (_seaQuestPresets != null) return _seaQuestPresets;

                _seaQuestPresets = new List<WingSpans>();
                _seaQuestPresets.Add(DefaultSeaQuestPreset);
                _seaQuestPresets.Add(new WingSpans("Short", "Short vertical wing", 1.5, 0.5, 1.2));
                _seaQuestPresets.Add(new WingSpans("Large", "Large horizontal wings", 2, 0.75, 1.2));

                return _seaQuestPresets;
            }
        }

        private static List<WingSpans> GetPresets()
        {
            // Some names repeat between current and obsolete entries; for example, the obsolete
            // Standard has a vertical span of 0.8 against the current 0.75.
            return new List<WingSpans>(SeaQuestPresets)
            {
                DefaultSeaQuest2Preset,
                new WingSpans("Standard", "Standard wings", 1.5, .8, 1.2, true),
                new WingSpans("Large", "Large horizontal wings", 2, .8, 1.2, true),
                new WingSpans("Old Large", "Large vertical and horizontal wings", 2, 0.75, 1.2, true),
                new WingSpans("Tall", "Large vertical with standard horizontal wings", 1.5, .75, 1.2, true),
                new WingSpans("Compact", "Small vertical and horizontal wings", 1, 0.5, 1.2, true)
            };
        }

        /// <summary>
        /// Spans are compared exactly; for example, (1.5, 0.75, 1.2) matches DefaultSeaQuestPreset
        /// but not the obsolete Standard.
        /// </summary>
        public bool Equals(double h, double v, double l) => HorizontalSpan == h && VerticalSpan == v && LongitudinalSpan == l;
    }
}
