/*
 * Marks a class, struct or interface, at most once, as a serialization target with a kind and a
 * priority. Level is backed by a nullable field and reads Priority.None until it is assigned.
 */
using System;

namespace Serialization.Targeting
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    [Marker]
    internal sealed class SerializationTargetAttribute : MappingAttribute
    {
        private SerializationKind targetType;
        internal System.Nullable<Priority> NullableLevel;

        public SerializationKind TargetType { get => targetType; set => targetType = value; }
        public Priority Level { get => NullableLevel ?? Priority.None; set => NullableLevel = value; }

        public SerializationTargetAttribute() : base() { }
        public SerializationTargetAttribute(SerializationKind targetType) { TargetType = targetType; }
        public SerializationTargetAttribute(string id) : base(id) { }
    }
}
