/*
 * Turns a trigger's start point and polarity into a PathGeometry that draws one rectangular pulse.
 * The single-value Convert takes a TriggerPath object and draws the wide form. The multi-value
 * Convert takes a Point and a bool from a MultiBinding and draws the narrow form. Both share
 * ConvertTriggerToPath, and neither converts back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace BELTEDOR.Oppd30eUtility
{
    public class TriggerPathConverter : IValueConverter, IMultiValueConverter
    {
        // 波形の生成
        private PathGeometry ConvertTriggerToPath(Point pt, bool polarity, bool normal = true)
        {
            LineSegment[] lines = new LineSegment[5];
            int yMul = 40;
            // Screen Y grows downward. Polarity true moves the baseline 40 lower and uses a
            // negative step, so the pulse rises on screen; false keeps the baseline and dips 40
            // down. pt is a copied struct, so the caller's point is unchanged.
            if (polarity == true)
            {
                pt.Y += 40;
                yMul = -40;
            }
            else
            {
                yMul = 40;
            }
            // 立ち上がりは時間通り
            // 立下りは時間+立ち上がり分 であることの表現
            int dt1 = normal ? 70 : 20;
            // Narrow form traced from (0,30) with polarity false: (20,30), down to (20,70), across
            // to (120,70), up to (120,30), then to (200,30), 200 wide in total. The wide form
            // spans 70+300+190 = 560.
            int dt2 = normal ? 300 : 100;
            int dt3 = normal ? 190 : 80;
            lines[0] = new LineSegment(new Point(pt.X + dt1, pt.Y), true);
            lines[1] = new LineSegment(new Point(lines[0].Point.X, lines[0].Point.Y + yMul), true);
            lines[2] = new LineSegment(new Point(lines[1].Point.X + dt2, lines[1].Point.Y), true);
            lines[3] = new LineSegment(new Point(lines[2].Point.X, lines[2].Point.Y - yMul), true);
            lines[4] = new LineSegment(new Point(lines[3].Point.X + dt3, lines[3].Point.Y), true);
            // The figure is left open, so the five segments draw as a polyline without a closing
            // edge back to the start.
            PathFigure figure = new PathFigure(pt, lines, false);
            return new PathGeometry() { Figures = { figure } };
        }

        #region IValueConverter メンバ
        // トリガー設定 -> 波形
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a TriggerPath, null included, yields null and so no geometry.
            if (value is TriggerPath)
            {
                TriggerPath tp = value as TriggerPath;
                return ConvertTriggerToPath(tp.Pt, tp.Polarity);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion


        #region IMultiValueConverter メンバ
        // 波形の開始位置と極性から -> 波形
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects values[0] to be a Point and values[1] a bool; values of other types make the
            // casts throw.
            if (values == null)
            {
                return null;
            }
            Point pt = (Point)values[0];
            bool polarity = (bool)values[1];
            return ConvertTriggerToPath(pt, polarity, false);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
