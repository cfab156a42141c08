/*
 * Drives the Android head of the running app through AppHost: the NFC service's Listen, fed tags
 * by the adapter, and the web view renderer's settings, clients and effect. The NFC test runs one
 * Listen after another: first while the activity is paused, then a mixed NDEF message, then a tag
 * with no NDEF data, then a token cancelled mid-wait. Each wait goes through WaitAsync, so a hang
 * fails on AppHost.Timeout. Text builds the NDEF Text records those tags carry.
 */
using System.Text;
using Android.Nfc;
using Android.Webkit;
using Tormenex.Mobile.Droid.Effects;
using Tormenex.Mobile.Droid.Renderers;
using Tormenex.Mobile.Forms.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tormenex.Tests
{
    public class AndroidHeadTests
    {
        [Fact]
        public async Task NfcReadsTheTextsOfATagWhileResumedAndListenEndsWithCancellation()
        {
            // ResetAsync starts the app on first use and returns it to MainPage, so the NFC
            // service resolved below is the running app's own.
            await AppHost.ResetAsync();
            var nfc = AppHost.Resolve<INfcService>();
            var adapter = NfcAdapter.GetDefaultAdapter(AppHost.Activity);

            // MainActivity turns reader mode off while paused: no tag reaches a waiting Listen.
            AppHost.Activity.PerformPause();
            // The finally resumes the activity even when an assertion fails; without it every
            // later Listen, here or in other tests, would get no tag.
            try
            {
                var paused = nfc.Listen();
                // False means no reader took the tag, so the pending Listen is still waiting.
                Assert.False(adapter.DeliverTag(new Tag(new NdefMessage(new[] { Text("fr", "HALL-IN", false) }))));
                await nfc.Abort();
                // Abort ends that waiting Listen with a cancellation; a hang would surface as a
                // TimeoutException from WaitAsync instead and fail the assertion.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => paused.WaitAsync(AppHost.Timeout));
            }
            finally
            {
                AppHost.Activity.PerformResume();
            }

            var listen = nfc.Listen();
            var uri = new NdefRecord(NdefRecord.TnfWellKnown, new[] { (byte)'U' }, null, new byte[] { 4, (byte)'x' });
            // A UTF-8 Text, a URI record and a UTF-16 Text: Listen must skip the URI record,
            // decode both encodings and keep record order.
            Assert.True(adapter.DeliverTag(new Tag(new NdefMessage(new[] { Text("fr", "EMPREINTE", false), uri, Text("en-GB", "Clé n°2", true) }))));
            Assert.Equal(new[] { "EMPREINTE", "Clé n°2" }, await listen.WaitAsync(AppHost.Timeout));
            await nfc.Abort();   // after a finished Listen: must not throw

            var plain = nfc.Listen();
            // DeliverTag's result is not checked here; what matters is that a tag without NDEF
            // data still ends Listen, with an empty list.
            adapter.DeliverTag(new Tag());   // not an NDEF tag
            Assert.Empty(await plain.WaitAsync(AppHost.Timeout));

            using var cts = new CancellationTokenSource();
            var cancelled = nfc.Listen(cts.Token);
            // Cancelled after Listen has started, so this covers a token that fires mid-wait.
            cts.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled.WaitAsync(AppHost.Timeout));
        }

        [Fact]
        public async Task WebViewRendererAppliesItsSettingsAndClients()
        {
            await AppHost.ResetAsync();
            var renderer = await AppHost.OnMainAsync(() => Task.FromResult(HostScreen.CreateRenderer(new Xamarin.Forms.WebView())));
            var web = Assert.IsType<TormenexWebViewRenderer>(renderer).Control;

            var settings = web.Settings;
            Assert.False(settings.MediaPlaybackRequiresUserGesture());
            Assert.Equal(MixedContentHandling.NeverAllow, settings.MixedContentMode);
            Assert.True(settings.AllowFileAccess && settings.AllowContentAccess);
            Assert.False(settings.AllowFileAccessFromFileURLs || settings.AllowUniversalAccessFromFileURLs);
            Assert.True(settings.DomStorageEnabled && settings.JavaScriptEnabled && settings.JavaScriptCanOpenWindowsAutomatically);
            Assert.False(settings.SafeBrowsingEnabled);

            Assert.IsType<CustomWebViewClient>(web.WebViewClient);
            // The camera and microphone go to the app's own pages on its local server, and to no other origin.
            var resources = new[] { "android.webkit.resource.VIDEO_CAPTURE", "android.webkit.resource.AUDIO_CAPTURE" };
            var request = new PermissionRequest("http://127.0.0.1:59002/", resources);
            var chrome = Assert.IsType<CustomWebViewChrome>(web.WebChromeClient);
            chrome.OnPermissionRequest(request);
            Assert.Equal(resources, request.GrantedResources);
            var other = new PermissionRequest("https://pages.example/", resources);
            chrome.OnPermissionRequest(other);
            // Denied with nothing granted: the request is refused outright, not granted an empty
            // set.
            Assert.True(other.Denied);
            Assert.Null(other.GrantedResources);

            // The pages' Forms effect "Tormenex.WebViewEffect" resolves to the head's platform effect.
            Assert.IsType<WebViewEffect>(Effect.Resolve("Tormenex.WebViewEffect"));
        }

        // An NDEF Text record: status byte (bit 7 = UTF-16, low 6 bits = language code length), language code, text.
        static NdefRecord Text(string language, string text, bool utf16)
        {
            // Example: "en-GB" with utf16 true gives status 0x80 | 5 = 0x85, and "fr" in UTF-8
            // gives 0x02. A code longer than 63 characters would spill past the six length bits.
            var payload = new[] { (byte)((utf16 ? 0x80 : 0) | language.Length) }
                .Concat(Encoding.ASCII.GetBytes(language))
                .Concat((utf16 ? Encoding.Unicode : Encoding.UTF8).GetBytes(text))
                .ToArray();
            return new NdefRecord(NdefRecord.TnfWellKnown, NdefRecord.RtdText.ToArray(), null, payload);
        }
    }
}
