/*
 * Checks the webview's file input and its camera requests. The first test grants the storage and
 * camera permissions once, then picks a file, takes a photo and cancels, and counts the uploads.
 * The second test checks that the app's own pages get video capture and a page on another origin
 * does not.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Symbols.Tests
{
    public class UploadTests
    {
        [Fact]
        public void FileInputGetsThePickedImageOrTheCamerasPhoto()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            string photo = Path.Combine(phone.Data, "ticket.jpg");
            File.WriteAllText(photo, "jpeg");
            phone.Send("click upload.jsp");
            phone.Expect("[webview] " + PhoneProcess.App + "upload.jsp");
            phone.Send("upload");
            // The permission prompt appears only on the first upload; later uploads go straight to
            // the chooser.
            phone.Expect("[permission] android.permission.CAMERA android.permission.WRITE_EXTERNAL_STORAGE android.permission.READ_EXTERNAL_STORAGE [Allow] [Deny]");
            phone.Send("press Allow");
            phone.Expect("[chooser] Image Chooser");
            phone.Send("pick " + photo);
            phone.Expect("[upload] file://" + photo);
            phone.Send("upload");
            phone.Expect("[chooser] Image Chooser");
            phone.Send("pick camera");
            phone.Expect("[upload] content://media/external/images/media/");
            phone.Send("upload");
            phone.Expect("[chooser] Image Chooser");
            // Cancelling uploads nothing, and the next upload is still expected to open the
            // chooser.
            phone.Send("pick cancel");
            phone.Send("upload");
            phone.Expect("[chooser] Image Chooser");
            phone.Send("tap Login");
            phone.Expect("[webview] " + PhoneProcess.App + "login.jsp");
            // Exactly two uploads are expected, the picked file and the photo; the cancel added
            // none.
            Assert.Equal(2, phone.Lines.Count(l => l.StartsWith("[upload]")));
        }

        [Fact]
        public void PageAskingForTheCameraOpensTheChooserAndOnlyTheAppsSiteGetsIt()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            phone.Send("media");
            phone.Expect("[chooser] Image Chooser");
            phone.Expect("[phone] granted android.webkit.resource.VIDEO_CAPTURE");
            string partner = PhoneProcess.Origin.Replace("127.0.0.1", "localhost") + "/partner/offer.html";
            phone.Send("click " + partner + "#webview");
            phone.Expect("[webview] " + partner + "? \"Partner offer\"");
            phone.Send("media");
            phone.Expect("[phone] denied android.webkit.resource.VIDEO_CAPTURE");
        }
    }
}
