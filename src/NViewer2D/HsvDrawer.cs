namespace NViewer2D
{
    public class HsvDrawer : IDrawable 
    {
        private const float saturation = 1.0f;              // maximum saturation
        private const float value = 1.0f;                   // maximum value

        private int maxHue = 360;                           // maximum hue angle
        private Microsoft.Maui.Graphics.Color baseColor = Colors.Green; // base color
        public byte type = 0;                               // 0 for hue selection, 1 for saturation selection, 2 for value selection
        public float inputHue = 1.0f;                       // normalized input hue (0-1)

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            if (type == 0)
            {
                int canvasW = (int)dirtyRect.Width;                         // get the width of the canvas
                int canvasH = (int)dirtyRect.Height;                        // get the height of the canvas
                
                for (int x = 0; x < canvasW; x++)                           // for each pixel in the width
                {
                    float hue = ((float)x / canvasW) * maxHue;       // calculate the hue for the current pixel
                    Microsoft.Maui.Graphics.Color color = ColorFromHSV(hue, 1.0f, 1.0f);        // convert the hue to a color

                    canvas.FillColor = color;                               // set the color for the pixel
                    canvas.FillRectangle(x, 0, 1, canvasH);                 // draw a line of that color
                }
            }

            if (type == 1)
            {
                int canvasW = (int)dirtyRect.Width;                         // get the width of the canvas
                int canvasH = (int)dirtyRect.Height;                        // get the height of the canvas

                for (int x = 0; x < canvasW; x++)                           // for each pixel in the width
                {
                    float normalizedSaturation = (float)x / canvasW;        // calculate the saturation for the current pixel
                    Microsoft.Maui.Graphics.Color color = ColorFromHSV(inputHue * 360d, normalizedSaturation, 1.0f);         // convert the hue to a color

                    canvas.FillColor = color;                               // set the color for the pixel
                    canvas.FillRectangle(x, 0, 1, canvasH);                 // draw a line of that color
                }
            }

            if (type == 2)
            {
                int canvasW = (int)dirtyRect.Width;                         // get the width of the canvas
                int canvasH = (int)dirtyRect.Height;                        // get the height of the canvas

                for (int x = 0; x < canvasW; x++)                           // for each pixel in the width
                {
                    Microsoft.Maui.Graphics.Color color = ColorFromHSV(inputHue * 360d, 1.0f, (float)x / canvasW);         // convert the hue to a color

                    canvas.FillColor = color;                               // set the color for the pixel
                    canvas.FillRectangle(x, 0, 1, canvasH);                 // draw a line of that color
                }
            }
        }

        public void ColorToHSV(Microsoft.Maui.Graphics.Color color, out float hue, out float saturation, out float value)
        {
            float r = color.Red;                                    // get red value from color parameter
            float g = color.Green;                                  // get green value from color parameter
            float b = color.Blue;                                   // get blue value from color parameter

            float max = Math.Max(r, Math.Max(g, b));                // find maximum RGB value
            float min = Math.Min(r, Math.Min(g, b));                // find minimum RGB value

            float delta = max - min;                                // calculate difference between max and min

            hue = 0;                                                // initialize hue to 0
            saturation = 0;                                         // initialize saturation to 0
            value = max;                                            // set value (brightness) to maximum RGB component

            if (delta != 0)                                         // if there's variation in RGB components
            {
                if (max == r)                                       // if red is the maximum component
                {
                    hue = (g - b) / delta;                          // calculate hue based on green and blue
                }
                else if (max == g)                                  // if green is the maximum component
                {
                    hue = ((b - r) / delta) + 2;                    // calculate hue based on blue and red
                }
                else if (max == b)                                  // if blue is the maximum component
                {
                    hue = ((r - g) / delta) + 4;                    // calculate hue based on red and green
                }

                hue *= 60;                                          // convert hue to degrees (0-360)
                if (hue < 0)                                        // if hue is negative
                {
                    hue += 360;                                     // normalize hue to positive range
                }
            }

            if (max != 0)                                           // if maximum RGB value isn't black
            {
                saturation = (delta / max);                         // calculate saturation as ratio of delta to max
            }
        }

        public Microsoft.Maui.Graphics.Color ColorFromHSV(double hue, double saturation, double value)
        {
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;     // determine which of the 6 hue segments to use
            double frac = hue / 60 - Math.Floor(hue / 60);          // calculate fractional part of hue segment

            value = value * 255;                                    // scale value to 0-255 range
            saturation = saturation * 255;                          // scale saturation to 0-255 range

            double p = value;                           // max color value
            double q = value * (1 - (saturation / 255));// min color value
            double t = value * (1 - (frac * saturation / 255));// falling color value
            double v = value * (1 - ((1 - frac) * saturation / 255));// rising color value

            if (hi == 0)                                            // if in RED/YELLOW segment
            {
                return Microsoft.Maui.Graphics.Color.FromRgba(  Convert.ToInt32(p), 
                                                                Convert.ToInt32(v), 
                                                                Convert.ToInt32(q), 255);
            }
            if (hi == 1)                                            // if in YELLOW/GREEN segment
            {
                return Microsoft.Maui.Graphics.Color.FromRgba(  Convert.ToInt32(t), 
                                                                Convert.ToInt32(p), 
                                                                Convert.ToInt32(q), 255);
            }

            if (hi == 2)                                            // if in GREEN/CYAN segment
            {
                return Microsoft.Maui.Graphics.Color.FromRgba(  Convert.ToInt32(q), 
                                                                Convert.ToInt32(p), 
                                                                Convert.ToInt32(v), 255);
            }

            if (hi == 3)                                            // if in CYAN/BLUE segment
            {
                return Microsoft.Maui.Graphics.Color.FromRgba(  Convert.ToInt32(q), 
                                                                Convert.ToInt32(t), 
                                                                Convert.ToInt32(p), 255);
            }

            if (hi == 4)                                            // if in BLUE/MAGENTA segment
            {
                return Microsoft.Maui.Graphics.Color.FromRgba(  Convert.ToInt32(v), 
                                                                Convert.ToInt32(q), 
                                                                Convert.ToInt32(p), 255);
            }

            return Microsoft.Maui.Graphics.Color.FromRgba(  Convert.ToInt32(p), 
                                                            Convert.ToInt32(q), 
                                                            Convert.ToInt32(t), 255);
        }
    }
}
