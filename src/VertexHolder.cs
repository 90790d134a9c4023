using System;
using melvimex;

/// <summary>
/// Owns the given Vertex and disposes it on Dispose, so the caller must not dispose or share it.
/// </summary>
class VertexHolder : IDisposable
{
    public VertexHolder(Vertex dest)
    {
        this.vertex = dest;
    }

    public Vertex GetVertex()
    {
        return vertex;
    }

    #region IDisposable メンバ

    protected virtual void ReleaseResources(Boolean disposing)
    {
        if( disposing )
        {
            IDisposable objectToDispose;
            // The is check already excludes null, so a null vertex is simply skipped.
            if( vertex is IDisposable )
            {
                objectToDispose = (IDisposable) vertex;
                if( objectToDispose != null ) objectToDispose.Dispose();
            }
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    #endregion


    Vertex vertex;
}
