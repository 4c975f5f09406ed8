// Stand-in for Managed DirectX (Microsoft.DirectX.Direct3D): a plain device for Verts.cs. It draws
// the edges of the triangle list from stream 0 onto its window with GDI+, each vertex taken through
// World * View * Projection. No textures, lighting, culling or depth.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20 }
    public enum SwapEffect { Discard = 1 }
    [Flags] public enum VertexFormats { Position = 0x2, PositionNormal = 0x12, Diffuse = 0x40, Texture1 = 0x100 }
    public enum Pool { Default = 0, Managed = 1 }
    [Flags] public enum Usage { None = 0 }
    public enum Cull { None = 1 }
    [Flags] public enum ClearFlags { Target = 1 }
    public enum PrimitiveType { TriangleList = 4 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
    }

    public class RenderStateManager
    {
        public Cull CullMode;
        public bool Lighting;
        public Color Ambient;
    }

    public class Transforms
    {
        public Matrix World, View, Projection;
    }

    public class CustomVertex
    {
        public struct PositionNormalTextured
        {
            public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
        }
    }

    public class Texture : IDisposable
    {
        /// <summary>
        /// The bitmap is ignored and an empty texture returned, whereas Managed DirectX copies the
        /// image into a Direct3D texture.
        /// </summary>
        public static Texture FromBitmap(Device device, Bitmap image, Usage usage, Pool pool)
        {
            return new Texture();
        }

        // Holds nothing to release.
        public void Dispose()
        {
        }
    }

    public class VertexBuffer
    {
        internal readonly CustomVertex.PositionNormalTextured[] Vertices;
        public event EventHandler Created;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            Vertices = new CustomVertex.PositionNormalTextured[numVerts];
        }

        /// <summary>
        /// Offset and flags are ignored: the whole backing array comes back and writes land in it
        /// at once, so Unlock has nothing to do.
        /// </summary>
        public Array Lock(int offsetToLock, int flags)
        {
            return Vertices;
        }

        public void Unlock()
        {
        }
    }

    public class Device
    {
        readonly Control renderWindow;
        Bitmap frame;
        VertexBuffer stream;
        public RenderStateManager RenderState = new RenderStateManager();
        public Transforms Transform = new Transforms();
        public VertexFormats VertexFormat;
        public event EventHandler DeviceReset;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            this.renderWindow = renderWindow;
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            Size size = renderWindow.ClientSize;
            if (frame == null || frame.Size != size)
                frame = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
            using (Graphics g = Graphics.FromImage(frame))
                g.Clear(color);
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void SetTexture(int stage, Texture texture)
        {
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            stream = streamData;
        }

        /// <summary>
        /// primitiveType is ignored. A triangle with any corner at w &lt;= 0 is skipped whole,
        /// where Direct3D would clip it.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            Matrix m = Matrix.Multiply(Matrix.Multiply(Transform.World, Transform.View), Transform.Projection);
            using (Graphics g = Graphics.FromImage(frame))
                for (int triangle = 0; triangle < primitiveCount; triangle++)
                {
                    PointF[] points = new PointF[3];
                    bool inFront = true;
                    for (int corner = 0; corner < 3; corner++)
                    {
                        CustomVertex.PositionNormalTextured v = stream.Vertices[startVertex + triangle * 3 + corner];
                        float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
                        float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
                        float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
                        inFront &= w > 0;
                        points[corner] = new PointF((x / w + 1) * frame.Width / 2, (1 - y / w) * frame.Height / 2);
                    }
                    if (inFront)
                        g.DrawPolygon(Pens.White, points);
                }
        }

        public void Present()
        {
            using (Graphics g = renderWindow.CreateGraphics())
                g.DrawImage(frame, 0, 0);
        }
    }
}
