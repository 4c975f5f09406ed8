// Stand-in for Managed DirectX (Microsoft.DirectX): the vector, the matrices and the exception
// that Verts.cs uses. Matrices are Direct3D's left-handed ones, for row vectors (v * M).
using System;

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Cross, Dot and Normalize here, and Matrix.Multiply below, are internal, unlike Managed
        /// DirectX, where they are public.
        /// </summary>
        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal static Vector3 Normalize(Vector3 a)
        {
            float length = (float)Math.Sqrt(Dot(a, a));
            return new Vector3(a.X / length, a.Y / length, a.Z / length);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Matrix { M11 = c, M13 = -s, M22 = 1, M31 = s, M33 = c, M44 = 1 };
        }

        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(new Vector3(cameraTarget.X - cameraPosition.X, cameraTarget.Y - cameraPosition.Y, cameraTarget.Z - cameraPosition.Z));
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix {
                M11 = x.X, M12 = y.X, M13 = z.X,
                M21 = x.Y, M22 = y.Y, M23 = z.Y,
                M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Vector3.Dot(x, cameraPosition), M42 = -Vector3.Dot(y, cameraPosition), M43 = -Vector3.Dot(z, cameraPosition), M44 = 1
            };
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
            float depth = zfarPlane / (zfarPlane - znearPlane);
            return new Matrix { M11 = yScale / aspectRatio, M22 = yScale, M33 = depth, M34 = 1, M43 = -znearPlane * depth };
        }

        internal static Matrix Multiply(Matrix a, Matrix b)
        {
            float[] l = a.Values(), r = b.Values(), p = new float[16];
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    for (int k = 0; k < 4; k++)
                        p[row * 4 + col] += l[row * 4 + k] * r[k * 4 + col];
            return new Matrix {
                M11 = p[0], M12 = p[1], M13 = p[2], M14 = p[3], M21 = p[4], M22 = p[5], M23 = p[6], M24 = p[7],
                M31 = p[8], M32 = p[9], M33 = p[10], M34 = p[11], M41 = p[12], M42 = p[13], M43 = p[14], M44 = p[15]
            };
        }

        float[] Values()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }
    }

    public class DirectXException : Exception
    {
    }
}
