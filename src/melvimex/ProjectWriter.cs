/*
 * Thin wrapper over XmlWriter: the constructor opens an indented file and starts the document.
 * beginNode and endNode calls must nest, and attributes belong to the node just begun. Dispose
 * closes the writer.
 */
using System;
using System.Xml;

namespace melvimex
{
    /// <summary>Writes the project XML to a file.</summary>
    public class ProjectWriter : IDisposable
    {
        private readonly XmlWriter writer;

        public ProjectWriter(string path)
        {
            writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true });
            writer.WriteStartDocument();
        }

        public void beginNode(string name)
        {
            writer.WriteStartElement(name);
        }

        public void writeAttribute(string name, string value)
        {
            // Must follow beginNode before any child node is written, or XmlWriter throws.
            writer.WriteAttributeString(name, value);
        }

        public void endNode()
        {
            writer.WriteEndElement();
        }

        public void Dispose()
        {
            writer.Close();
        }
    }
}
