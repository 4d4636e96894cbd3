/*
 * Checks the conversions between XNA and SimplySim math types, and the ranges of the random number
 * helpers.
 */
using System.Collections.Generic;
using PridaBex;
using SimplySim.Maths;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ConverterTransposesRotationsAndKeepsTranslations()
        {
            // The XNA matrix has its rotation in the upper 3x3 block and nothing in the
            // translation row.
            Microsoft.Xna.Framework.Matrix xna = new Microsoft.Xna.Framework.Matrix(1, 2, 3, 0, 4, 5, 6, 0, 7, 8, 9, 0, 0, 0, 0, 1);
            SimplySim.Maths.Matrix simply = Converter.ToSimply(xna);
            // The rotation comes across transposed. For example, simply.M12 equals xna.M21, which
            // is 4.
            Assert.Equal(new float[] { 1, 4, 7, 2, 5, 8, 3, 6, 9 },
                new float[] { simply.M11, simply.M12, simply.M13, simply.M21, simply.M22, simply.M23, simply.M31, simply.M32, simply.M33 });

            // Converting back transposes the rotation again and puts the translation 10, 11, 12 in
            // row 4.
            Microsoft.Xna.Framework.Matrix back = Converter.ToXna(new TransformMatrix(simply, new SimplySim.Maths.Vector3(10, 11, 12)));
            Assert.Equal(new float[] { 1, 2, 3, 0, 4, 5, 6, 0, 7, 8, 9, 0, 10, 11, 12, 1 },
                new float[] { back.M11, back.M12, back.M13, back.M14, back.M21, back.M22, back.M23, back.M24,
                              back.M31, back.M32, back.M33, back.M34, back.M41, back.M42, back.M43, back.M44 });

            SimplySim.Maths.Quaternion quaternion = Converter.ToSimply(new Microsoft.Xna.Framework.Quaternion(1, 2, 3, 4));
            // XNA takes X, Y, Z, W in that order, so (1, 2, 3, 4) has W = 4, which is listed first
            // here.
            Assert.Equal(new float[] { 4, 1, 2, 3 }, new float[] { quaternion.W, quaternion.X, quaternion.Y, quaternion.Z });
            Assert.Equal(3f, Converter.ToXna(Converter.ToSimply(new Microsoft.Xna.Framework.Vector3(1, 2, 3))).Z);
        }

        [Fact]
        public void RandomVectorsTakeWholeValuesFromTheirRange()
        {
            HashSet<float> seen = new HashSet<float>();
            for (int i = 0; i < 200; i++)
            {
                // The upper bound is excluded, so every component is 0, 1 or 2. With 600 values
                // drawn, all three are almost sure to appear.
                SimplySim.Maths.Vector3 v = GenerateRandom.NextVector3(0, 3);
                seen.UnionWith(new[] { v.X, v.Y, v.Z });
            }
            Assert.Equal(new HashSet<float> { 0, 1, 2 }, seen);
            // Equal bounds give that bound itself.
            Assert.Equal(5f, GenerateRandom.NextVector3(5, 5).Y);
            // NextInt(3, 4) can only give 3.
            Assert.InRange(GenerateRandom.NextInt(3, 4), 3, 3);
            Assert.InRange(GenerateRandom.NextDouble(), 0, 0.999999999);
        }
    }
}
