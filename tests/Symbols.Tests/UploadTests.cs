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
            phone.Send("pick cancel");
            phone.Send("tap Login");
            phone.Expect("[webview] " + PhoneProcess.App + "login.jsp");
            Assert.Equal(2, phone.Lines.Count(l => l.StartsWith("[upload]")));
        }

        [Fact]
        public void PageAskingForTheCameraOpensTheChooser()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            phone.Send("media");
            phone.Expect("[chooser] Image Chooser");
        }
    }
}
