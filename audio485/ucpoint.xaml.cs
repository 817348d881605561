/*
 * Draws a vertical level meter whose bar grows with a level from 0 to 1, next to a column of scale
 * labels. Level clamps and rounds its input, ignores changes under 0.01, and sizes the bar from
 * the border's laid-out height. Coordinate takes a comma-separated label list and rebuilds extra
 * grid rows and text blocks. The first label always reuses tb0. TextOnLeft is read only inside the
 * Coordinate setter, so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace audio485
{
    /// <summary>
    /// UCPoint.xaml 的互動邏輯
    /// </summary>
    public partial class UCPoint : UserControl
    {
        private double mLevel;
        /// <summary>
        /// After a Coordinate set, item 0 is tb0 and the rest are blocks created and added to
        /// mgrid.
        /// </summary>
        private List<TextBlock> mText = new List<TextBlock>();

        public UCPoint()
        {
            InitializeComponent();
        }

        public bool TextOnLeft { get; set; }

        public string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        public double Level
        {
            get { return mLevel; }
            set
            {
                // Rounds to two decimals and then clamps, so 1.234 becomes 1 and -0.5 becomes 0.
                double fLevel = Math.Max(0, Math.Min(1, Math.Round(value, 2)));
                // Skips changes under 0.01. Because mLevel starts at 0, an initial set of 0 does
                // nothing.
                if (Math.Abs(fLevel - mLevel) < 0.01f) return;
                mLevel = fLevel;
                // The bar height is never less than its width. With a border height of 102 and a
                // bar width of 10, fHeight is 90, and level 0.5 gives 10 + 45 = 55. Before layout
                // fHeight is not positive, so only mLevel is stored.
                double fHeight = bdBorder.ActualHeight - 2 - bLevel.ActualWidth;
                if (fHeight > 0) bLevel.Height = bLevel.ActualWidth + fHeight * mLevel;
            }
        }

        public double Value { get { return mLevel; } set { Level = value; } }

        public string Coordinate
        {
            get
            {
                string[] t = new string[mText.Count];
                for (int i = 0; i < mText.Count; i++) t[i] = mText[i].Text;
                // Returns the label texts in order, e.g. "0,-10,-20".
                return string.Join(",", t);
            }
            set
            {
                // Rows 0 and 1 come from the markup. Only rows added by a previous set are
                // removed.
                if (mgrid.RowDefinitions.Count > 2) mgrid.RowDefinitions.RemoveRange(2, mgrid.RowDefinitions.Count - 2);

                // row holds the label column: 0 when labels are on the left, 1 otherwise.
                int row = TextOnLeft ? 0 : 1;

                Grid.SetColumn(bdBorder, TextOnLeft ? 1 : 0);
                if (TextOnLeft)
                {
                    mgrid.ColumnDefinitions[0].Width = GridLength.Auto;
                    mgrid.ColumnDefinitions[1].Width = new GridLength(32);
                }
                else
                {
                    mgrid.ColumnDefinitions[0].Width = new GridLength(32);
                    mgrid.ColumnDefinitions[1].Width = GridLength.Auto;
                }
                // Starts at 1 so that tb0, which belongs to the markup, stays in the grid.
                for (int i = 1; i < mText.Count; i++) mgrid.Children.Remove(mText[i]);

                mText = new List<TextBlock> { tb0 };
                string[] t = value.Split(',');
                mText[0].Text = t[0];
                mText[0].HorizontalAlignment = TextOnLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                Grid.SetColumn(mText[0], row);
                // For "0,-10,-20", tb0 gets "0". Each further label adds a star row and an auto
                // row, and sits in the auto row, so rows 3 and 5.
                for (int i = 1; i < t.Length; i++)
                {
                    mgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    mgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // The new label copies tb0's colour so all labels match.
                    mText.Add(new TextBlock
                    {
                        Text = t[i],
                        Foreground = mText[0].Foreground,
                        HorizontalAlignment = TextOnLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                    });
                    mgrid.Children.Add(mText[i]);
                    Grid.SetRow(mText[i], mgrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(mText[i], row);
                }
            }
        }
    }
}

namespace audio485
{
    /// <summary>
    /// The level meter: UCPoint under the name its callers use.
    /// </summary>
    public class UCLevel : UCPoint
    {
    }
}
