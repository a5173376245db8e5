/*
 * Builds a menu row cell from a SymbolsMenuItem: an icon on the left, the item's title filling the
 * middle, and a badge area on the right. The item becomes the cell's BindingContext, and callers
 * update the badge after construction through SetBadge.
 */
using System;

using Symbols.Models;

using Xamarin.Forms;

namespace Symbols.Controls
{
    public class CustomImageCell : ViewCell
    {
        readonly Image image;
        readonly Label titleLabel;
        readonly Image badgeImage;
        readonly Label badgeCountLabel;

        public CustomImageCell (SymbolsMenuItem item)
        {
            image = new Image();

            badgeImage = new Image();
            
            // The custom font is applied only on Android; on other platforms the family is an
            // empty string.
            titleLabel = new Label() {
                HorizontalOptions=LayoutOptions.StartAndExpand,
                FontFamily = Device.RuntimePlatform == Device.Android ? "GraphikApp-Bold" : "",
                Text=item.Title,
                TextColor=Color.FromHex("#0B3D91"),
                VerticalTextAlignment=TextAlignment.Center
            };

            BindingContext=item;

            // Only the exact empty string skips loading; any other icon name is turned into an
            // image URL by HttpHelper.GetMobileImageUrl.
            if (!"".Equals(item.Icon))
            {
                image.Source = Helpers.HttpHelper.GetMobileImageUrl(item.Icon);
            }

            badgeCountLabel = new Label()
            {
                Text = "",
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == Device.Android ? "GraphikApp-Bold" : null,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Fixed 50-unit row; every RelativeLayout child is pinned at the origin, 30 units wide
            // and as tall as its parent.
            View = new StackLayout
            {
                Padding=new Thickness(5,0,5,0),
                Orientation=StackOrientation.Horizontal,
                HeightRequest = 50,
                Children = {
                    new RelativeLayout
                    {
                        // The icon container hugs the start, so the expanding title label takes
                        // the free space between the icon and the badge.
                        HorizontalOptions=LayoutOptions.Start,
                        Children={
                            {image, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(30), Constraint.RelativeToParent(parent=>parent.Height) }
                        }
                    },

                    titleLabel,
                    new RelativeLayout
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Children={
                            {badgeImage, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(30), Constraint.RelativeToParent(parent=>parent.Height) },
                            {badgeCountLabel, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(30), Constraint.RelativeToParent(parent=>parent.Height) }
                        }
                    },

                }
            };
        }

        /// <summary>
        /// A positive count shows the red dot with the number drawn over it in the same 30-unit
        /// box, e.g. SetBadge(3) shows "3"; zero or a negative count clears both.
        /// </summary>
        public void SetBadge(int count) {
            if (count > 0)
            {
                badgeImage.Source = "red_dot.png";
                badgeCountLabel.Text = count.ToString();
            }
            else {
                badgeImage.Source = null;
                badgeCountLabel.Text = "";
            }
        }

    }
}
