// Stand-in for NurApi's core: a byte FIFO of fixed capacity. Writing more than fits throws; callers lock it.
namespace NurApiDotNet
{
    public class NurRingBuffer
    {
        readonly byte[] _buffer;
        int _head;
        int _count;

        public NurRingBuffer(int size)
        {
            _buffer = new byte[size];
        }

        public int GetCount() => _count;

        public int GetFree() => _buffer.Length - _count;

        public void Write(byte[] data, int len)
        {
            if (len > GetFree())
                throw new NurApiException($"Ring buffer overflow: {len} bytes, {GetFree()} free");
            for (int i = 0; i < len; i++)
                _buffer[(_head + _count + i) % _buffer.Length] = data[i];
            _count += len;
        }

        /// <summary>Copies up to dest.Length bytes from the front without removing them; returns how many.</summary>
        public int Peek(byte[] dest)
        {
            int n = Math.Min(dest.Length, _count);
            for (int i = 0; i < n; i++)
                dest[i] = _buffer[(_head + i) % _buffer.Length];
            return n;
        }

        public int Read(byte[] dest)
        {
            int n = Peek(dest);
            DiscardBytes(n);
            return n;
        }

        public void DiscardBytes(int count)
        {
            count = Math.Min(count, _count);
            _head = (_head + count) % _buffer.Length;
            _count -= count;
        }

        public void Reset()
        {
            _head = 0;
            _count = 0;
        }
    }
}
