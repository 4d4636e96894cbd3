/*
 * Wraps one process-wide Random instance to give integers in a range, doubles in [0, 1) and
 * vectors with whole-number components.
 */
using System;
using Microsoft.Xna.Framework;
using SimplySim.Maths;

namespace PridaBex
{
    public static class GenerateRandom
    {
        static Random _random = new Random();

        public static SimplySim.Maths.Vector3 NextVector3(int rdmMin, int rdmMax)
        {
            // Random.Next excludes its upper bound, so NextVector3(-5, 5) gives components from -5
            // to 4, and equal bounds give that value.
            float rdmX = _random.Next(rdmMin, rdmMax);
            float rdmY = _random.Next(rdmMin, rdmMax);
            float rdmZ = _random.Next(rdmMin, rdmMax);

            return new SimplySim.Maths.Vector3(rdmX, rdmY, rdmZ);
        }

        public static int NextInt(int min, int max)
        {
            return _random.Next(min, max);
        }

        public static double NextDouble()
        {
            return _random.NextDouble();
        }
    }
}
