// Stand-in for Android.Nfc and Android.Nfc.Tech: one adapter that keeps its reader callback, so that the
// host or a test can deliver a tag built from NDEF records.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    [Flags]
    public enum NfcReaderFlags
    {
        NfcA = 1,
        NfcB = 2,
        NfcF = 4,
        NfcV = 8,
        NfcBarcode = 16,
    }

    public sealed class NfcAdapter : Java.Lang.Object
    {
        static readonly NfcAdapter s_default = new NfcAdapter();
        IReaderCallback _callback;

        public interface IReaderCallback
        {
            void OnTagDiscovered(Tag tag);
        }

        public static NfcAdapter GetDefaultAdapter(Context context) => s_default;

        /// <summary>
        /// Flags and extras are ignored here, unlike Android, which reads only the tag technologies
        /// the flags name.
        /// </summary>
        public void EnableReaderMode(Activity activity, IReaderCallback callback, NfcReaderFlags flags, Bundle extras) => _callback = callback;

        public void DisableReaderMode(Activity activity) => _callback = null;

        // A tag comes near the phone: false when reader mode is off.
        public bool DeliverTag(Tag tag)
        {
            var callback = _callback;
            callback?.OnTagDiscovered(tag);
            return callback != null;
        }
    }

    public sealed class Tag : Java.Lang.Object
    {
        public Tag() { }

        public Tag(NdefMessage ndefMessage) => NdefMessage = ndefMessage;

        internal NdefMessage NdefMessage { get; }
    }

    public sealed class NdefMessage : Java.Lang.Object
    {
        readonly NdefRecord[] _records;

        public NdefMessage(NdefRecord[] records) => _records = records;

        public NdefRecord[] GetRecords() => _records;
    }

    public sealed class NdefRecord : Java.Lang.Object
    {
        public const short TnfWellKnown = 1;

        readonly byte[] _type;
        readonly byte[] _payload;

        /// <summary>
        /// The id is dropped and no argument checked in this stub, unlike Android, which keeps the
        /// id and rejects invalid records.
        /// </summary>
        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            _type = type;
            _payload = payload;
        }

        public static IList<byte> RtdText => new byte[] { (byte)'T' };

        public short Tnf { get; }

        public byte[] GetTypeInfo() => _type;

        public byte[] GetPayload() => _payload;
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        Ndef(NdefMessage message) => CachedNdefMessage = message;

        public NdefMessage CachedNdefMessage { get; }

        // Null when the tag carries no NDEF message.
        public static Ndef Get(Tag tag) => tag.NdefMessage == null ? null : new Ndef(tag.NdefMessage);
    }
}
