/*
 * Converts matrices, quaternions and vectors between XNA and SimplySim math types. Vectors convert
 * in both directions, and each other type converts in one direction only. Each method builds a new
 * value from the fields of its argument.
 */
using SimplySim.Dynamics;
using SimplySim.Maths;
using SimplySim.Simulation.Engine;
using SimplySim.Xna.Engine.Scene;
using SimplySim.Xna.Engine.Controllers;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Resources;

using SimplySim;

using Microsoft.Xna.Framework;

namespace PridaBex
{
    public static class Converter
    {
        public static SimplySim.Maths.Matrix ToSimply(Microsoft.Xna.Framework.Matrix matrix)
        {
            // The XNA elements are read column by column (M11, M21, M31 first), which is the same
            // order in which ToXna reads the SimplySim matrix.
            return new SimplySim.Maths.Matrix(matrix.M11, matrix.M21, matrix.M31, matrix.M12, matrix.M22, matrix.M32, matrix.M13, matrix.M23, matrix.M33);
        }

        public static SimplySim.Maths.Quaternion ToSimply(Microsoft.Xna.Framework.Quaternion quaternion)
        {
            // SimplySim takes the scalar part W first, while XNA keeps it last.
            return new SimplySim.Maths.Quaternion(quaternion.W, quaternion.X, quaternion.Y, quaternion.Z);
        }

        public static Microsoft.Xna.Framework.Vector3 ToXna(SimplySim.Maths.Vector3 vector3)
        {
            return new Microsoft.Xna.Framework.Vector3(vector3.X, vector3.Y, vector3.Z);
        }

        public static SimplySim.Maths.Vector3 ToSimply(Microsoft.Xna.Framework.Vector3 vector3)
        {
            return new SimplySim.Maths.Vector3(vector3.X, vector3.Y, vector3.Z);
        }
        
        public static Microsoft.Xna.Framework.Matrix ToXna(TransformMatrix matrix)
        {
            var mat = matrix.M;
            var pose = matrix.t;
            // The XNA constructor takes elements row by row, so each SimplySim column becomes an
            // XNA row. The translation fills the fourth row (M41 to M43), with 1 in M44, as XNA's
            // row-vector layout expects.
            return new Microsoft.Xna.Framework.Matrix(mat.M11, mat.M21, mat.M31, 0, mat.M12, mat.M22, mat.M32, 0, mat.M13, mat.M23, mat.M33, 0, pose.X, pose.Y, pose.Z, 1);
        }
    }
}
