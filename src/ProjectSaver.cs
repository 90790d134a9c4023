using System;
using melvimex;

sealed class ProjectSaver
{
    private readonly Graph graph;
    private readonly ProjectWriter writer;
    private readonly Boolean should_check_for_version;
    private Boolean deleted;

    internal ProjectSaver(Graph graph, ProjectWriter writer, Boolean should_check_for_version)
    {
        this.graph = graph;
        this.writer = writer;
        this.should_check_for_version = should_check_for_version;
        this.deleted = false;
    }

    /// <summary>
    /// Tries for 100 to enter the graph lock. On failure nothing is saved and _Deleted stays false,
    /// so the save can be tried again.
    /// </summary>
    internal void SaveProject()
    {
        // A second call after a successful save fails this assert.
        melvimex.Debug.Assert(!deleted);

        deleted = graph.tryEnter(100);

        if(deleted)
        {
            try
            {
                graph.saveImpl(writer, should_check_for_version);
            }
            finally
            {
                graph.exit();
            }
        }
    }

    internal Boolean _Deleted
    {
        get { return deleted; }
    }
}
