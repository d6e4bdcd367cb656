/*
 * Defines an exception that carries a resource name alongside its message. The static factories
 * pass the message and name through MessageFormatter.aDMvCM17Ul, then build the exception with the
 * internal constructor, which stores the name. The public constructors never set the name, so
 * GetResourceName returns null for them.
 */
#pragma warning disable 1591
using System;
using sn1Dl1oc2mmpFnc8FCf;
using V5fuMPvpANyALNVrsdy;
using TMP5GcH6QeXfEpWtLtv;
using w7ndQqvE6DKX7lOgNFD;
#pragma warning restore 1591

namespace App.Failures {
    [Serializable]
    [Metadata]
    internal class ResourceException : AppException {
        public string GetResourceName() {
            return resourceName;
        }

        private void SetResourceName(string name) {
            resourceName = name;
        }

        private string resourceName;
        public ResourceException() {
            
        }

        public ResourceException(string message) : base(message) {
            
        }

        public ResourceException(string message, Exception innerException) : base(message, innerException) {
            
        }

        public ResourceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
            
        }

        internal ResourceException(string message, Exception innerException, string name) : base(message, innerException) {
            
            SetResourceName(name);
        }


        /// <summary>
        /// Gets the name from the source through GSQHVH51jC and then defers to Create, so both
        /// factories format the message the same way.
        /// </summary>
        internal static ResourceException CreateFromSource(ResourceSource source, string message, Exception innerException) {
            return Create(source.GSQHVH51jC(), message, innerException);
        }

        internal static ResourceException Create(string name, string message, Exception innerException) {
            // The incoming message is replaced by the formatter's result, while the unformatted
            // name is stored separately.
            message = MessageFormatter.aDMvCM17Ul(null, name, message);
            return new ResourceException(message, innerException, name);
        }
    }
}
