/*
 * Describes a two-color gradient with a scale, an angle and a style, and derives a single average
 * color from it. Clone copies both colors, so the copy shares no CMColor with the original.
 */
using System;

namespace CymeTec
{
    [Serializable]
    public class CMGradient : CMIClone<CMGradient>
    {
        public CMColor StartColor { get; set; }
        public CMColor StopColor { get; set; }
        public double Scale { get; set; }
        public double Angle { get; set; }
        public CMGradientStyle Style { get; set; }

        /// <summary>
        /// Defaults to an opaque black-to-white linear gradient with scale 1 and angle 0.
        /// </summary>
        public CMGradient()
        {
            StartColor = new CMColor(0.0, 0.0, 0.0, 1.0);
            StopColor = new CMColor(1.0, 1.0, 1.0, 1.0);
            Scale = 1.0f;
            Angle = 0.0f;
            Style = CMGradientStyle.kGradientStyleLinear;
        }

        /// <summary>
        /// The colors are stored as passed, not copied, so later changes to them show through in
        /// this gradient.
        /// </summary>
        public CMGradient(CMColor theStartColor, CMColor theStopColor, double theScale, double theAngle, CMGradientStyle theStyle)
        {
            StartColor = theStartColor;
            StopColor = theStopColor;
            Scale = theScale;
            Angle = theAngle;
            Style = theStyle;
        }


        //
        //	CMGradient::GetAverageColor()
        //
        //	Returns the color which is the average of StartColor and StopColor

        public CMColor AverageColor()
        {
            // BlendColors at 0.5 gives the midpoint of each channel, so black and white give a 0.5
            // gray; alpha is then forced to 1.
            CMColor tmpColor = CMColor.BlendColors(StartColor, StopColor, 0.5);
            return new CMColor(tmpColor.Red, tmpColor.Green, tmpColor.Blue, 1.0f);
        }

        public CMGradient Clone()
        {
            return new CMGradient(StartColor.Clone(), StopColor.Clone(), Scale, Angle, Style);
        }


    }
}
