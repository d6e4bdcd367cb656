/*
 * Pairs a byte-array slice with a context object.
 */
namespace BackendData
{
    internal class BufferEntry
    {
        public Lay6YNxXS3d20WpKtUU.jGeLP0x0wGkg5j1cZ83 Context;
        public kfMTA3P4ngc8bpWBepG.dGWZloPXHYosbVfMjY2 Buffer;

        public BufferEntry(byte[] data, int offset, int count)
        {
            UUDp8Jj95DVyPrm9xNQs.PY3IrLj9E6cAmUfcYv6m.kob7plDdXAU();
            // Context is not set here, so it stays null until a caller assigns it.
            Buffer = new kfMTA3P4ngc8bpWBepG.dGWZloPXHYosbVfMjY2(data, offset, count);
        }
    }
}
