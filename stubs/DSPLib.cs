// Replacement for DSPLib (FFT, windows and spectrum helpers), which no registry serves: the members
// that GameController calls, with the FFT handed to MathNet.Numerics.
using System.Linq;
using MathNet.Numerics.IntegralTransforms;

namespace DSPLib
{
    public class FFT
    {
        int length;

        public void Initialize(uint inputDataLength)
        {
            length = (int)inputDataLength;
        }

        // The single-sided spectrum, length / 2 + 1 bins as (real, imaginary) pairs, scaled so that a
        // sine of amplitude A gives a bin of magnitude A.
        public double[] Execute(double[] timeSeries)
        {
            double[] spectrum = new double[length + 2];
            System.Array.Copy(timeSeries, spectrum, length);
            Fourier.ForwardReal(spectrum, length, FourierOptions.Matlab);
            for (int i = 0; i < spectrum.Length; i++)
            {
                spectrum[i] *= (i < 2 || i >= length ? 1.0 : 2.0) / length;
            }
            return spectrum;
        }
    }

    public static class DSP
    {
        public static class Window
        {
            public enum Type
            {
                Hanning
            }

            public static double[] Coefficients(Type type, uint points)
            {
                return MathNet.Numerics.Window.Hann((int)points);
            }

            public static class ScaleFactor
            {
                // Undoes the window's loss of a sine's amplitude.
                public static double Signal(double[] window)
                {
                    return window.Length / window.Sum();
                }
            }
        }

        public static class Math
        {
            public static double[] Multiply(double[] a, double[] b)
            {
                return a.Zip(b, (x, y) => x * y).ToArray();
            }

            public static double[] Multiply(double[] a, double b)
            {
                return a.Select(x => x * b).ToArray();
            }
        }

        public static class ConvertComplex
        {
            public static double[] ToMagnitude(double[] spectrum)
            {
                return Enumerable.Range(0, spectrum.Length / 2).Select(i => System.Math.Sqrt(spectrum[2 * i] * spectrum[2 * i] + spectrum[2 * i + 1] * spectrum[2 * i + 1])).ToArray();
            }
        }
    }
}
