/*
 * Holds a vertex passed in and disposes it when the holder is disposed. GetVertex hands out the
 * same reference, so that vertex becomes unusable once the holder is disposed.
 */
using System;
using melvimex;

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
            // A null vertex is simply skipped.
            IDisposable objectToDispose = vertex as IDisposable;
            if( objectToDispose != null ) objectToDispose.Dispose();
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
