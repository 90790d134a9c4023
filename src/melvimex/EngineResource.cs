/*
 * Loads the colour mask and inverted colour mask pixel shaders from paths under a Shader folder;
 * Engine.initialize makes one.
 */
namespace melvimex
{
    public class EngineResource
    {
        public PixelShader colorMask, invColorMask;

        public EngineResource()
        {
            colorMask = new PixelShader(@"Shader\colorMask.pso");
            invColorMask = new PixelShader(@"Shader\invColorMask.pso");
        }
    }
}
