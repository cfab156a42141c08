/*
 * Reads NDEF text records from NFC tags for shared code. Initialize turns on reader mode for the
 * current activity with this object as the callback, and Release turns it off. Between them,
 * Listen stores a fresh TaskCompletionSource in _tcs and waits on it, and OnTagDiscovered
 * completes it with the tag's texts or with the exception it hit. Abort cancels the token source
 * made by the parameterless Listen, which cancels that wait.
 */
using Android.Nfc;
using Android.Nfc.Tech;
using Tormenex.Mobile.Forms.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Tormenex.Mobile.Droid.Services
{
    public class NfcService : Java.Lang.Object, NfcAdapter.IReaderCallback, INfcService
    {
        public NfcService() { }

        private CancellationTokenSource _cts;
        private TaskCompletionSource<List<string>> _tcs;

        public void Initialize()
        {
            NfcAdapter.GetDefaultAdapter(Xamarin.Essentials.Platform.AppContext).EnableReaderMode(Platform.CurrentActivity, this, NfcReaderFlags.NfcA | NfcReaderFlags.NfcB | NfcReaderFlags.NfcF | NfcReaderFlags.NfcV | NfcReaderFlags.NfcBarcode, null);
        }

        public void Release()
        {
            NfcAdapter.GetDefaultAdapter(Xamarin.Essentials.Platform.AppContext).DisableReaderMode(Platform.CurrentActivity);
        }

        public async Task<List<string>> Listen()
        {
            using (_cts = new CancellationTokenSource())
            {
                return await Listen(_cts.Token);
            }
        }

        public Task Abort()
        {
            try { _cts?.Cancel(); } catch (ObjectDisposedException) { } // a finished Listen() has disposed it
            
            return Task.CompletedTask;
        }

        public async Task<List<string>> Listen(CancellationToken ct)
        {
            // The lambda captures the local, so cancelling ends this listen's task even after a
            // later Listen has replaced _tcs.
            var tcs = _tcs = new TaskCompletionSource<List<string>>();

            using (ct.Register(() => { tcs.TrySetCanceled(); })) //Register cancels this listen's tcs
            {
                return await tcs.Task;
            }
        }

        public void OnTagDiscovered(Tag tag)
        {
            // Null until the first Listen, so earlier tags are ignored; the field is never
            // cleared, so later tags reach an already completed source and the Try calls do
            // nothing.
            if (_tcs != null)
            {
                try
                {
                    List<string> nfcListMsg = new List<string>();
                    var ndef = Ndef.Get(tag);
                    if (ndef != null)
                    {
                        foreach (var record in ndef.CachedNdefMessage.GetRecords())
                        {
                            if (record.Tnf == NdefRecord.TnfWellKnown && record.GetTypeInfo().SequenceEqual(NdefRecord.RtdText))
                            {
                                byte[] payload = record.GetPayload();
                                // Status byte: bit 7 picks UTF-16, and the low six bits give the
                                // language code length; e.g. bytes 02 'e' 'n' 'H' 'i' give UTF-8,
                                // skip 3 bytes and decode 2 as "Hi".
                                Encoding textEncoding = ((payload[0] & 128) == 0) ? Encoding.GetEncoding("UTF-8") : Encoding.GetEncoding("UTF-16");
                                int langCodeLen = payload[0] & 63;
                                var s = textEncoding.GetString(payload, langCodeLen + 1, payload.Length - langCodeLen - 1);
                                nfcListMsg.Add(s);
                            }
                        }
                    }
                    _tcs.TrySetResult(nfcListMsg);
                }
                catch (Exception exception)
                {
                    _tcs.TrySetException(exception);
                }
            }
        }
    }
}
