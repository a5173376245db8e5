/*
 * Builds a swipeable four-page onboarding carousel in which each page is a full-screen image with
 * a tappable close icon in its top-right corner. The constructor picks one top padding by platform
 * and passes it to CreatePage for every page, along with each page's image file name. Tapping any
 * close icon hands control to App.LoadApp.
 */
using System.Linq;
using Xamarin.Forms;

namespace Symbols.Views
{
    public class OnboardingPage : CarouselPage
    {
        public OnboardingPage()
        {
            var thickness = new Thickness();
            // iOS and Android get 40 units of top padding, and every other platform gets none.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.Android:
                    thickness = new Thickness(0, 40, 0, 0);
                    break;

                default:
                    thickness = new Thickness();
                    break;
            }
            Children.Add(CreatePage(thickness, "onboard1"));
            Children.Add(CreatePage(thickness, "onboard2"));
            Children.Add(CreatePage(thickness, "onboard3"));
            Children.Add(CreatePage(thickness, "onboard4"));
        }

        private ContentPage CreatePage(Thickness padding, string image)
        {

            var closeImage = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Scale = 1,
                Source = ImageSource.FromFile("x")
            };
            closeImage.GestureRecognizers.Add(new TapGestureRecognizer(OnCloseTap));

            var layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The background is added before the close icon so the icon is drawn above it. The
            // rectangle (0, 0, 1, 1) with AbsoluteLayoutFlags.All covers the whole layout, and
            // Aspect.Fill stretches the image to fit without keeping its aspect ratio.
            layout.Children.Add(new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = ImageSource.FromFile(image),
                Aspect = Aspect.Fill
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // set the close image in the top-right corner
            layout.Children.Add(closeImage,
                                new Rectangle(0.99, 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                                AbsoluteLayoutFlags.PositionProportional);
            var page = new ContentPage()
            {
                Padding = padding,
                Content = layout
            };
            return page;
        }

        /// <summary>
        /// Every page's close icon uses this same handler, so leaving onboarding from any page does
        /// the same thing.
        /// </summary>
        void OnCloseTap(Xamarin.Forms.View arg1, object arg2)
        {
            App.LoadApp();
        }
    }
}
