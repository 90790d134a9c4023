using System;
using melvimex;

sealed class ProjectSaver
{
    private readonly Graph graph;
    private readonly ProjectWriter writer;
    private readonly Boolean should_check_for_version;
    private Boolean saved;

    internal ProjectSaver(Graph graph, ProjectWriter writer, Boolean should_check_for_version)
    {
        this.graph = graph;
        this.writer = writer;
        this.should_check_for_version = should_check_for_version;
        this.saved = false;
    }

    /// <summary>
    /// Tries for 100 to enter the graph lock. On failure nothing is saved and Saved stays false,
    /// so the save can be tried again.
    /// </summary>
    internal void SaveProject()
    {
        // A second call after a successful save fails this assert.
        melvimex.Debug.Assert(!saved);

        saved = graph.tryEnter(100);

        if(saved)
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

    internal Boolean Saved
    {
        get { return saved; }
    }
}
