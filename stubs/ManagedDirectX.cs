// Stand-in for Managed DirectX's vertex shader: the shader file is named, never compiled.
namespace Microsoft.DirectX.Direct3D
{
    public class VertexShader
    {
        public VertexShader(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
