/*
 * Builds one button per caption and stores the caption in Tag, so the chosen option can be read
 * back. A caption equal to defaultCaption becomes the Enter button; one equal to cancelCaption
 * becomes the Escape button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Sollavo.UI.Wpf.UI
{
    public static class ButtonBuilder
    {
        public static IEnumerable<ButtonBase> Build(string[] captions, string defaultCaption, string cancelCaption)
        {
            // Select is lazy: each enumeration creates new Button instances, so callers should
            // materialize the result once.
            return captions.Select(caption => new Button
            {
                Content = caption,
                Tag = caption,
                IsDefault = caption == defaultCaption,
                IsCancel = caption == cancelCaption,
                MinWidth = 75,
                Margin = new Thickness(8, 0, 0, 0)
            });
        }
    }
}
