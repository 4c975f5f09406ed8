using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
namespace WindowsApplication1
{
    /// <summary>
    /// The constructor shows the form and runs its own render loop, so creating a Verts returns
    /// only after the window closes. The form is disposed by then.
    /// </summary>
    public class Verts: Form
    {
        private Device device = null;        //Our rendering device
        VertexBuffer vertexBuffer = null;      // vertices
        VertexBuffer edge = null;              // edge vertexBuffer
        Texture tex = null;                    // read from texture.bmp on the first frame
        bool pause = false;
        private PresentParameters presentParams = new PresentParameters();
        public float[] x;
        public float[] y;
        public float[] z;
        public float[] u;
        public float[] v;
        public float[] nx;
        public float[] ny;
        public float[] nz;
        public float zoom = 3.0f;
        public float avx = 0;
        public float avy = 0;
        public float avz = 0;
        /// <summary>
        /// Every array is sized by X.Length, so Y, Z, NX, NY and NZ must be at least that long. U
        /// and V are copied by their own length: if longer they throw, and if shorter the rest
        /// stays 0. decimal to float loses precision.
        /// </summary>
        public Verts(decimal[] X, decimal[] Y, decimal[] Z, decimal[] U, decimal[] V, decimal[] NX, decimal[] NY, decimal[] NZ)
        {
            x = new float[X.Length];
            y = new float[X.Length];
            z = new float[X.Length];
            u = new float[X.Length];
            v = new float[X.Length];
            nx = new float[X.Length];
            ny = new float[X.Length];
            nz = new float[X.Length];

            for (int i = 0; i < x.Length; i++)
            {
                x[i] = (float)X[i];
            }
            for (int i = 0; i < x.Length; i++)
            {
                y[i] = (float)Y[i];
            }
            for (int i = 0; i < x.Length; i++)
            {
                z[i] = (float)Z[i];
            }
            for (int i = 0; i < U.Length; i++)
            {
                u[i] = (float)U[i];
            }
            for (int i = 0; i < V.Length; i++)
            {
                v[i] = (float)V[i];
            }
            for (int i = 0; i < x.Length; i++)
            {
                nx[i] = (float)NX[i];
            }
            for (int i = 0; i < x.Length; i++)
            {
                ny[i] = (float)NY[i];
            }
            for (int i = 0; i < x.Length; i++)
            {
                nz[i] = (float)NZ[i];
            }
            for (int i = 0; i < x.Length; i++)
            {
                avx = avx + x[i];
            }
            // The centroid becomes the camera target. Empty input gives 0/0, which is NaN for
            // float, not an exception.
            avx = avx / x.Length;
            for (int i = 0; i < x.Length; i++)
            {
                avy = avy + y[i];
            }
            avy = avy / x.Length;
            for (int i = 0; i < x.Length; i++)
            {
                avz = avz + z[i];
            }
            avz = avz / x.Length;
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.Text = "Direct3D Tutorial 3 - Matrices";
            
                // Disposes this form when the loop ends or when initialization fails.
                using (Verts frm = this)
                {
                    if (!frm.InitializeGraphics()) // Initialize Direct3D
                    {
                        MessageBox.Show("Could not initialize Direct3D.  This tutorial will exit.");
                        return;
                    }
                    frm.Show();
                    // While the form is still valid, render and process messages
                    while (frm.Created)
                    {
                        frm.Render();
                        Application.DoEvents();
                    }
                    if (tex != null)
                        tex.Dispose();
                }
            
        }
        //Initializing Direct3D
        public bool InitializeGraphics()
        {
            try
            {
                presentParams.Windowed = true;
                presentParams.SwapEffect = SwapEffect.Discard;
                device = new Device(0, DeviceType.Hardware, this,
                                    CreateFlags.SoftwareVertexProcessing,
                                    presentParams);
                // DeviceReset does not fire at creation, so the create and reset handlers are
                // called directly once.
                device.DeviceReset += new System.EventHandler(this.OnResetDevice);
                this.OnCreateDevice(device, null);
                this.OnResetDevice(device, null);
                pause = false;

                return true;

            }
            catch (DirectXException)
            {
                return false;
            }
        }
        public void OnCreateDevice(object sender, EventArgs e)
        {
            Device dev = (Device)sender;
            // The buffer holds x.Length vertices in the default pool. The Created handler refills
            // it whenever it is recreated, and it is called directly here for the first fill.
            this.vertexBuffer = new VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured), x.Length, dev, 0,
                                              VertexFormats.Position | VertexFormats.Diffuse, Pool.Default);
            vertexBuffer.Created += new System.EventHandler(this.OnCreateVertexBuffer);
            this.OnCreateVertexBuffer(vertexBuffer, null);
        }
        public void OnResetDevice(object sender, EventArgs e)
        {
            Device dev = (Device)sender;
            // Turn off culling, so we see the front and back of the triangle
            dev.RenderState.CullMode = Cull.None;
            // Turn off lighting
            dev.RenderState.Lighting = false;
        }
        public void OnCreateVertexBuffer(object sender, EventArgs e)
        {
            VertexBuffer vb = (VertexBuffer)sender;
            // Lock(0, 0) maps the whole buffer. Unlock must follow before the buffer is drawn.
            Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured[] verts = (Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured[])vb.Lock(0, 0);
            for (int i = 0; i < x.Length; i++)
            {
                verts[i].X = x[i];
                verts[i].Y = y[i];
                verts[i].Z = z[i];
                verts[i].Tu = u[i];
                verts[i].Tv = v[i];
                verts[i].Nx = nx[i];
                verts[i].Ny = ny[i];
                verts[i].Nz = nz[i];
            }
            vb.Unlock();
        }
        // this example textures the picture
        private void Render()
        {
            if (device == null)
                return;
            if (pause)
                return;
            // Loaded once from a fixed path on the first frame. If the file is absent, the Bitmap
            // constructor throws.
            if (tex == null)
                using (Bitmap bmp = new Bitmap(@"C:\texture.bmp"))
                    tex = Texture.FromBitmap(device, bmp, Usage.None, Pool.Managed);
            device.Clear(ClearFlags.Target, Color.Blue, 1.0f, 0);
            device.BeginScene();
            // sets the texture to the picture loaded from "texture.bmp"
            device.SetTexture(0, tex);
            device.RenderState.Lighting = false;
            device.RenderState.Ambient = Color.White;
            // Setup the world, view, and projection matrices
            SetupMatrices();
            // Draw the triangles in the vertex buffer. We are passing the vertices
            // down a "stream", so first we need to specify the source of that
            // stream, which is our vertex buffer.
            device.SetStreamSource(0, vertexBuffer, 0);
            // Next we need to set the vertex format for the vertices.
            device.VertexFormat = (VertexFormats.PositionNormal | VertexFormats.Texture1);
            // Finally, we ask the device to render the triangles.
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, x.Length / 3);
            device.SetStreamSource(0, edge, 0);
            device.EndScene();
            device.Present();
        }
        private void SetupMatrices()
        {
            // TickCount gives us time in milliseconds; taking it modulo
            // 10000 gives a value that repeats every 10 seconds
            int time = System.Environment.TickCount % 10000;
            // We determine the angle of rotation by multiplying the above value
            // with pi*2, and dividing by 10000. This is so that the model rotates
            // once every 10 seconds. The pi*2 is because we want to rotate a full
            // 360 degrees
            float angle = time * (2.0f * (float)System.Math.PI) / 10000.0f;
            // Rotates about the world Y axis through the origin, not through the centroid.
            device.Transform.World = Matrix.RotationY(angle);
            // The eye sits zoom units toward -Z from the centroid. At zoom 0 eye and target
            // coincide, and below 0 the eye is on the +Z side.
            device.Transform.View = Matrix.LookAtLH(new Microsoft.DirectX.Vector3(avx, avy, avz - zoom), new Microsoft.DirectX.Vector3(avx, avy, avz), new Microsoft.DirectX.Vector3(0.0f, 1.0f, 0.0f));
            // The aspect ratio is fixed at 1. Geometry nearer than 1 unit or farther than 100 is
            // clipped.
            device.Transform.Projection = Matrix.PerspectiveFovLH((float)System.Math.PI / 4, 1f, 1.0f, 100.0f);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            this.Render();
        }
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // The Escape key code equals the ESC character (27), so the byte comparison matches
            // it.
            if ((byte)e.KeyChar == (byte)Keys.Escape)
                this.Close();
            // W moves the camera 0.5 closer and S moves it 0.5 away. zoom has no bound.
            if (e.KeyChar.ToString().ToLower() == "w")
            {
                zoom = zoom - 0.5f;
            }
            if (e.KeyChar.ToString().ToLower() == "s")
            {
                zoom = zoom + 0.5f;
            }
        }
        protected override void OnResize(System.EventArgs e)
        {
            // Render returns early while paused, so nothing draws while the window is minimized or
            // hidden.
            pause = (WindowState == FormWindowState.Minimized || Visible == false);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Verts
            // 
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "Verts";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Verts_FormClosed);
            this.ResumeLayout(false);

        }

        #endregion

        private void Verts_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Close();

        }

    }
}
