// Stand-in for the MongoDB query engine of the App Services server: the query filters and the
// aggregation stages that the app's repositories send, evaluated over BsonDocuments as MongoDB
// does. Filters: equality on a (dotted) field, an array field matching when it holds the value,
// $regex with $options, $and, $or. Stages: $match, $lookup, $facet, $skip, $limit, $count, and
// $group with _id "$field" and $first, $avg, $sum. Anything else is refused with an AppException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using MongoDB.Bson;
using Realms.Sync.Exceptions;

namespace Realms.Sync
{
    internal static class Query
    {
        private static AppException Refused(string message)
        {
            return new AppException(message, HttpStatusCode.BadRequest);
        }

        internal static bool TryGetPath(BsonDocument document, string path, out BsonValue value)
        {
            value = document;
            foreach (var part in path.Split('.'))
            {
                // A path stops at an array here, so "a.b" or "a.0" finds nothing when a is an
                // array; MongoDB looks into its elements.
                if (!(value is BsonDocument current) || !current.TryGetValue(part, out value))
                {
                    value = null;
                    return false;
                }
            }

            return true;
        }

        // ---- filters ----

        internal static bool Matches(BsonDocument document, BsonDocument filter)
        {
            if (filter == null)
            {
                return true;
            }

            foreach (var element in filter)
            {
                switch (element.Name)
                {
                    // An empty $and matches and an empty $or matches nothing here; MongoDB refuses
                    // both.
                    case "$and":
                        if (!Clauses(element).All(clause => Matches(document, clause)))
                        {
                            return false;
                        }
                        break;
                    case "$or":
                        if (!Clauses(element).Any(clause => Matches(document, clause)))
                        {
                            return false;
                        }
                        break;
                    default:
                        if (element.Name.StartsWith("$"))
                        {
                            throw Refused($"unknown top level operator: {element.Name} (not in the stand-in)");
                        }

                        if (!FieldMatches(document, element.Name, element.Value))
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        private static IEnumerable<BsonDocument> Clauses(BsonElement element)
        {
            return element.Value.AsBsonArray.Select(v => v.AsBsonDocument);
        }

        private static bool FieldMatches(BsonDocument document, string path, BsonValue condition)
        {
            var found = TryGetPath(document, path, out var value);

            if (condition is BsonDocument operators && operators.ElementCount > 0 && operators.GetElement(0).Name.StartsWith("$"))
            {
                foreach (var element in operators)
                {
                    switch (element.Name)
                    {
                        case "$regex":
                            var regex = MakeRegex(element.Value, operators.TryGetValue("$options", out var options) ? options : null);
                            if (!found || !Candidates(value).Any(v => v.IsString && regex.IsMatch(v.AsString)))
                            {
                                return false;
                            }
                            break;
                        case "$options":
                            break;
                        default:
                            throw Refused($"unknown operator: {element.Name} (not in the stand-in)");
                    }
                }

                return true;
            }

            return ValueEquals(found ? value : null, condition);
        }

        /// <summary>A field's value, and its elements too when it is an array.</summary>
        private static IEnumerable<BsonValue> Candidates(BsonValue value)
        {
            if (value is BsonArray array)
            {
                foreach (var item in array)
                {
                    yield return item;
                }
            }

            yield return value;
        }

        /// <summary>
        /// MongoDB equality: a missing field equals null, an array equals a value it holds, numbers
        /// compare by value whatever their type.
        /// </summary>
        internal static bool ValueEquals(BsonValue value, BsonValue expected)
        {
            if (value == null)
            {
                return expected.IsBsonNull;
            }

            return Candidates(value).Any(candidate => SameValue(candidate, expected));
        }

        private static bool SameValue(BsonValue a, BsonValue b)
        {
            if (a.IsNumeric && b.IsNumeric)
            {
                return a.ToDouble() == b.ToDouble();
            }

            return a.Equals(b);
        }

        /// <summary>The "i" option ignores case, the only option that the app sends.</summary>
        private static Regex MakeRegex(BsonValue pattern, BsonValue options)
        {
            var regexOptions = RegexOptions.CultureInvariant;
            // Only "i" is used; MongoDB's "m", "s" and "x" are ignored here, and patterns run as
            // .NET regular expressions, not PCRE.
            if (options != null && options.AsString.Contains('i'))
            {
                regexOptions |= RegexOptions.IgnoreCase;
            }

            try
            {
                return new Regex(pattern.AsString, regexOptions);
            }
            catch (ArgumentException exception)
            {
                throw Refused($"Regular expression is invalid: {exception.Message}");
            }
        }

        // ---- aggregation ----

        /// <summary>Runs a pipeline; lookUp gives the documents of another collection.</summary>
        internal static List<BsonDocument> Aggregate(IEnumerable<BsonDocument> input, IEnumerable<BsonDocument> pipeline, Func<string, List<BsonDocument>> lookUp)
        {
            var documents = input.ToList();
            foreach (var stage in pipeline)
            {
                // Keys after the first are ignored here; MongoDB refuses a stage with more than
                // one.
                var element = stage.GetElement(0);
                var argument = element.Value;
                switch (element.Name)
                {
                    case "$match":
                        var filter = AsDocument(element);
                        documents = documents.Where(d => Matches(d, filter)).ToList();
                        break;
                    case "$lookup":
                        documents = LookUp(documents, AsDocument(element), lookUp);
                        break;
                    case "$facet":
                        var facets = new BsonDocument();
                        foreach (var facet in AsDocument(element))
                        {
                            facets[facet.Name] = new BsonArray(Aggregate(documents, facet.Value.AsBsonArray.Select(s => s.AsBsonDocument), lookUp));
                        }

                        documents = new List<BsonDocument> { facets };
                        break;
                    case "$skip":
                        documents = documents.Skip(argument.ToInt32()).ToList();
                        break;
                    case "$limit":
                        // A $limit of 0 or less gives no documents here; MongoDB refuses it.
                        documents = documents.Take(argument.ToInt32()).ToList();
                        break;
                    case "$count":
                        documents = documents.Count == 0
                            ? new List<BsonDocument>()
                            : new List<BsonDocument> { new BsonDocument(argument.AsString, documents.Count) };
                        break;
                    case "$group":
                        documents = Group(documents, AsDocument(element));
                        break;
                    default:
                        throw Refused($"Unrecognized pipeline stage name: '{element.Name}' (not in the stand-in)");
                }
            }

            return documents;
        }

        private static BsonDocument AsDocument(BsonElement element)
        {
            return element.Value.AsBsonDocument;
        }

        private static List<BsonDocument> LookUp(List<BsonDocument> documents, BsonDocument spec, Func<string, List<BsonDocument>> lookUp)
        {
            var from = spec["from"].AsString;
            var localField = spec["localField"].AsString;
            var foreignField = spec["foreignField"].AsString;
            var asField = spec["as"].AsString;
            var foreign = lookUp(from);

            var result = new List<BsonDocument>();
            foreach (var document in documents)
            {
                var localValues = TryGetPath(document, localField, out var local)
                    ? (local is BsonArray array ? array.ToList() : new List<BsonValue> { local })
                    : new List<BsonValue> { BsonNull.Value };

                var joined = new BsonArray(foreign.Where(f =>
                {
                    var present = TryGetPath(f, foreignField, out var value);
                    return localValues.Any(l => ValueEquals(present ? value : null, l));
                }));

                var output = (BsonDocument)document.Clone();
                output[asField] = joined;
                result.Add(output);
            }

            return result;
        }

        private static BsonValue Evaluate(BsonValue expression, BsonDocument document)
        {
            if (expression.IsString && expression.AsString.StartsWith("$"))
            {
                return TryGetPath(document, expression.AsString.Substring(1), out var value) ? value : BsonNull.Value;
            }

            return expression;
        }

        private static List<BsonDocument> Group(List<BsonDocument> documents, BsonDocument spec)
        {
            var idExpression = spec["_id"];

            var keys = new List<BsonValue>();
            var members = new Dictionary<BsonValue, List<BsonDocument>>();
            foreach (var document in documents)
            {
                var key = Evaluate(idExpression, document);
                if (!members.TryGetValue(key, out var list))
                {
                    members[key] = list = new List<BsonDocument>();
                    keys.Add(key);
                }

                list.Add(document);
            }

            var result = new List<BsonDocument>();
            foreach (var key in keys)
            {
                var group = members[key];
                var output = new BsonDocument("_id", key);
                foreach (var field in spec)
                {
                    if (field.Name == "_id")
                    {
                        continue;
                    }

                    var op = field.Value.AsBsonDocument.GetElement(0);
                    var values = group.Select(d => Evaluate(op.Value, d)).ToList();
                    switch (op.Name)
                    {
                        case "$first":
                            output[field.Name] = values[0];
                            break;
                        case "$sum":
                            output[field.Name] = Sum(values.Where(v => v.IsNumeric));
                            break;
                        case "$avg":
                            var numbers = values.Where(v => v.IsNumeric).ToList();
                            output[field.Name] = numbers.Count == 0 ? (BsonValue)BsonNull.Value : new BsonDouble(numbers.Average(v => v.ToDouble()));
                            break;
                        default:
                            throw Refused($"unknown group operator '{op.Name}' (not in the stand-in)");
                    }
                }

                result.Add(output);
            }

            return result;
        }

        /// <summary>A sum of whole numbers stays whole, as the counts that the app reads are.</summary>
        private static BsonValue Sum(IEnumerable<BsonValue> numbers)
        {
            var list = numbers.ToList();
            // An Int64 total gives a double here, and an Int32 total past int range throws;
            // MongoDB gives a long in both cases.
            return list.All(n => n.IsInt32) ? (BsonValue)new BsonInt32(list.Sum(n => n.AsInt32)) : new BsonDouble(list.Sum(n => n.ToDouble()));
        }
    }
}
