/*
 * Models a frame as a list of slots, each with a 3D offset, and derives the frame's extent from
 * them. Width, Length and Height are the spread of slot offsets along X, Y and Z. They come from
 * six extreme slots that are cached and filled on first read; see CalcMinMaxSlots for when they
 * refresh. Equality rests on the preset id plus these spans, and DeepCopy clones the frame through
 * XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag
{
    [Serializable]
    public class Frame
    {
        /// <summary>
        /// -1 marks a frame that comes from no preset. Equals returns false whenever the other
        /// frame has -1, so such a frame is not equal even to itself.
        /// </summary>
        public int PresetId { get; set; } = -1;
        public List<Slot> Slots { get; set; } = new List<Slot>();

        public Frame()
        {
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Copies through an in-memory XML round trip. Only public read/write members are written,
        /// so the cached extreme slots are not copied and the copy recomputes them on first use.
        /// Slot and Offset3D must be XML-serializable for this to work.
        /// </summary>
        public Frame DeepCopy()
        {
            var stream = new MemoryStream();
            var srz = new XmlSerializer(typeof(Frame));
            srz.Serialize(stream, this);
            stream.Position = 0;
            return (Frame)srz.Deserialize(stream);
        }
        public bool Has(int slotId) => Slots.Any(s => s.Id == slotId);
        /// <summary>
        /// Intersect drops duplicates, so a repeated id makes the counts differ: slots {1, 2} with
        /// slotIds {1, 1} gives 1 against 2, which is false. slotIds is enumerated twice.
        /// </summary>
        public bool HasAll(IEnumerable<int> slotIds) => Slots.Select(s => s.Id).Intersect(slotIds).Count() == slotIds.Count();
        /// <summary>
        /// False for an empty slotIds.
        /// </summary>
        public bool HasAny(IEnumerable<int> slotIds) => Slots.Select(s => s.Id).Intersect(slotIds).Any();
        public void SetSlotOffset(int slotId, Offset3D offset)
        {
            var slot = Slots.FirstOrDefault(s => s.Id == slotId);
            if (slot != null)
            {
                slot.Offset = offset;
                // Clearing the cache makes the next span or extreme-slot read recompute. An
                // unknown slotId changes nothing.
                _minXSlot = _maxXSlot = _minYSlot = _maxYSlot = _minZSlot = _maxZSlot = null;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is Frame frame)
                return frame.PresetId != -1 && frame.PresetId == PresetId && frame.Length == Length && frame.Width == Width && frame.Height == Height;
            return false;
        }

        public override int GetHashCode() => PresetId.GetHashCode();

        /// <summary>
        /// An unknown id yields Offset3D.Zero rather than null, so GetSlotSpan measures from the
        /// origin for that id.
        /// </summary>
        public Offset3D GetOffset(int slotId) => GetSlot(slotId)?.Offset ?? Offset3D.Zero;
        public Slot GetSlot(int slotId) => Slots.FirstOrDefault(s => s.Id == slotId);
        public double GetSlotSpan(int slotA, int slotB) => GetOffset(slotA).DistanceTo(GetOffset(slotB));
        /// <summary>
        /// Computes once, then caches. SetSlotOffset clears the cache; other edits to Slots or
        /// offsets do not refresh it. Min/Max throw on an empty Slots list.
        /// </summary>
        private void CalcMinMaxSlots()
        {
            if (_minXSlot == null || _maxXSlot == null || _minYSlot == null || _maxYSlot == null || _minZSlot == null || _maxZSlot == null)
            {
                var minX = Slots.Min(s => s.Offset.X);
                var minY = Slots.Min(s => s.Offset.Y);
                var minZ = Slots.Min(s => s.Offset.Z);

                var maxX = Slots.Max(s => s.Offset.X);
                var maxY = Slots.Max(s => s.Offset.Y);
                var maxZ = Slots.Max(s => s.Offset.Z);

                // On ties, the first slot in list order wins.
                _minXSlot = Slots.FirstOrDefault(s => s.Offset.X == minX);
                _minYSlot = Slots.FirstOrDefault(s => s.Offset.Y == minY);
                _minZSlot = Slots.FirstOrDefault(s => s.Offset.Z == minZ);

                _maxXSlot = Slots.FirstOrDefault(s => s.Offset.X == maxX);
                _maxYSlot = Slots.FirstOrDefault(s => s.Offset.Y == maxY);
                _maxZSlot = Slots.FirstOrDefault(s => s.Offset.Z == maxZ);
            }
        }
        private Slot _maxZSlot;
        private Slot _minZSlot;
        private Slot _maxYSlot;
        private Slot _minYSlot;
        private Slot _maxXSlot;
        private Slot _minXSlot;
        /// <summary>
        /// Each extreme-slot getter runs CalcMinMaxSlots first, so reads stay lazy and are served
        /// from the cache after the first.
        /// </summary>
        public Slot MinXSlot
        {
            get
            {
                CalcMinMaxSlots();
                return _minXSlot;
            }
        }
        public Slot MaxXSlot
        {
            get
            {
                CalcMinMaxSlots();
                return _maxXSlot;
            }
        }
        public Slot MinYSlot
        {
            get
            {
                CalcMinMaxSlots();
                return _minYSlot;
            }
        }
        public Slot MaxYSlot
        {
            get
            {
                CalcMinMaxSlots();
                return _maxYSlot;
            }
        }
        public Slot MinZSlot
        {
            get
            {
                CalcMinMaxSlots();
                return _minZSlot;
            }
        }
        public Slot MaxZSlot
        {
            get
            {
                CalcMinMaxSlots();
                return _maxZSlot;
            }
        }
        /// <summary>
        /// Horizontal maps to X, vertical to Z and longitudinal to Y.
        /// </summary>
        public double HorizontalSpan => Width;

        public double VerticalSpan => Height;
        public double LongitudinalSpan => Length;

        public double Height
        {
            get
            {
                CalcMinMaxSlots();
                // Max minus min Z: slots at Z 0 and -0.5 give 0.5.
                return MaxZSlot.Offset.Z - MinZSlot.Offset.Z;
            }
        }
        public double Width
        {
            get
            {
                CalcMinMaxSlots();
                // Slots at X 1.5 and -1.5 give 3.0.
                return MaxXSlot.Offset.X - MinXSlot.Offset.X;
            }
        }
        public double Length
        {
            get
            {
                CalcMinMaxSlots();
                // Slots at Y 0 and 10 give 10.
                return MaxYSlot.Offset.Y - MinYSlot.Offset.Y;
            }
        }
    }
}
