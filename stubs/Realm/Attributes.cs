// Stand-in for the Realm SDK's model attributes. They only mark the models' properties here:
// the stand-in stores documents through MongoDB.Bson's own attributes, as the app's data does.
using System;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class MapToAttribute : Attribute
    {
        public MapToAttribute(string mapping) { Mapping = mapping; }

        public string Mapping { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute { }
}
