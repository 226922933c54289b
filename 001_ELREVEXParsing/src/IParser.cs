/*
 * Turns received text into device response objects through a template list, parses doubles, and
 * replaces templates matching a delete criterion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Parsing
{
    public interface IParser
    {
        List<Template> Templates { get; set; }
        Collection<IDeviceRO> Parse(DateTime timeReceived, string input);
        double DoubleParse(string s);
        List<Template> ReplaceTemplates(Predicate<Template> deleteCriterion, List<Template> templates);
    }
}
