/*
 * Holds the state of one outstanding request: active flag, retries, handle and timeout.
 */
namespace PendingOperations {
    internal class PendingRequest {
        public bool IsActive;
        public int RetryCount = 0;
        public xHqsYYfZcw0uiYmHgNN.ConnectionHandle Handle;
        public int TimeoutMs;
    }
}
