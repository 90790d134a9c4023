/*
 * Holds a particle effect's named textures and sprite sequences, each sprite pairing a texture
 * with its vertex and size. The particle element base draws each sequence's CurrentFrame sprite
 * and then advances it. The factory owns its textures: Dispose releases each one and empties the
 * texture map.
 */
using System;
using System.Collections.Generic;

namespace melvimex
{
    /// <summary>The textures of a particle effect and the sprite sequences cut from them.</summary>
    public class C_Factory : IDisposable
    {
        public readonly Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        public readonly Dictionary<string, C_SpriteSequence> SpriteSequences = new Dictionary<string, C_SpriteSequence>();

        public void AddTexture(string name, Texture texture)
        {
            // Indexer assignment, so a repeated name replaces the earlier texture.
            Textures[name] = texture;
        }

        public void AddSpriteSequence(string name, C_SpriteSequence sequence)
        {
            SpriteSequences[name] = sequence;
        }

        public void Dispose()
        {
            foreach (Texture texture in Textures.Values)
            {
                // Every texture added here is disposed, so none may be used by anything that
                // outlives the factory.
                texture.Dispose();
            }
            Textures.Clear();
        }
    }

    public class C_SpriteSequence : List<C_Sprite>
    {
        /// <summary>
        /// Index of the sprite drawn next; procAndRender wraps it modulo Count, so it stays within
        /// 0 to Count-1 once it starts there.
        /// </summary>
        public int CurrentFrame;
    }

    public class C_Sprite
    {
        public readonly Texture Texture;
        public readonly Vertex Vertex;
        public readonly int Size;

        public C_Sprite(Texture texture, Vertex vertex, int size)
        {
            Texture = texture;
            Vertex = vertex;
            Size = size;
        }
    }
}
