/*
 * Extends CsvHelper member maps with a per-member filter predicate and a choice of what an import
 * discards when that filter rejects a value. The two discard behaviours are fixed values of a
 * small comparable struct.
 */
using CsvHelper.Configuration;
using System;
using System.Reflection;

namespace ELREVEX.Infrastructure.Import
{
    public class FilterableMemberMap : MemberMap
    {
        public Func<object, MemberInfo, bool> FilterFunction { get; set; }
        public ImportFilterBehavior FilterBehavior { get; set; }

        /// <summary>
        /// Builds a new converter option bound to this map, plus data for the given member.
        /// </summary>
        public FilterableMemberMap(MemberInfo member) : base()
        {
            TypeConverterOption = new MemberMapTypeConverterOption(this);
            Data = new MemberMapData(member);
        }

        /// <summary>
        /// Wraps an existing map by taking over its converter option and data. FilterFunction
        /// starts null, and FilterBehavior starts as the struct default with Id 0.
        /// </summary>
        public FilterableMemberMap(MemberMap mm) : base()
        {
            TypeConverterOption = mm.TypeConverterOption;
            Data = mm.Data;
        }
    }

    public class FilterableMemberMap<T, TMember> : MemberMap<T, TMember>
    {
        public Func<T, bool> IsValidFunction { get; set; }
        public FilterableMemberMap(MemberInfo member) : base(member) { }
    }

    public struct ImportFilterBehavior : IComparable
    {
        public static ImportFilterBehavior DiscardReading()
        {
            return new ImportFilterBehavior
            {
                Id = 1,
                Name = "Sensor Values"
            };
        }

        public static ImportFilterBehavior DiscardLine()
        {
            return new ImportFilterBehavior
            {
                Id = 2,
                Name = "Full Row"
            };
        }

        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Orders by Id, so DiscardReading (1) sorts before DiscardLine (2); any other object,
        /// including null, gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ImportFilterBehavior)
            {
                ImportFilterBehavior c = (ImportFilterBehavior)obj;
                return this.Id.CompareTo(c.Id);
            }
            return -1;
        }
    }
}
