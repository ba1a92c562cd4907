// Replacement for Java POI's org.apache.poi.poifs.filesystem as the office parsers call it.
// The compound-file work is NPOI's; a document stream is a MemoryStream holding the whole
// document, so Read returns 0 at its end and Seek works from any origin, as a .NET Stream does.
using System;
using System.IO;

namespace org.apache.poi.poifs.filesystem {
	public class POIFSFileSystem {
		private NPOI.POIFS.FileSystem.POIFSFileSystem fs;

		/// <summary>Reads a compound file; anything else throws an IOException.</summary>
		public POIFSFileSystem(Stream stream) {
			try {
				// The stream stays open, as callers read it again when it is no compound file.
				fs = new NPOI.POIFS.FileSystem.POIFSFileSystem(NPOI.POIFS.FileSystem.POIFSFileSystem.CreateNonClosingInputStream(stream));
			} catch (IOException) {
				throw;
			} catch (Exception e) {
				throw new IOException("Invalid header signature; " + e.Message, e);
			}
		}

		/// <summary>The named document of the root folder; FileNotFoundException if there is none.</summary>
		public DocumentInputStream createDocumentInputStream(string name) {
			return new DocumentInputStream((DocumentEntry)getRoot().getEntry(name));
		}

		public DirectoryNode getRoot() {
			return new DirectoryNode(fs.Root);
		}
	}

	public class Entry {
		internal NPOI.POIFS.FileSystem.Entry entry;

		internal Entry(NPOI.POIFS.FileSystem.Entry entry) {
			this.entry = entry;
		}

		public bool isDocumentEntry() {
			return entry.IsDocumentEntry;
		}
	}

	public class DocumentEntry : Entry {
		internal DocumentEntry(NPOI.POIFS.FileSystem.Entry entry) : base(entry) {
		}
	}

	public class DirectoryNode : Entry {
		internal DirectoryNode(NPOI.POIFS.FileSystem.DirectoryNode node) : base(node) {
		}

		public Entry getEntry(string name) {
			NPOI.POIFS.FileSystem.DirectoryNode node = (NPOI.POIFS.FileSystem.DirectoryNode)entry;
			if (!node.HasEntry(name))
				throw new FileNotFoundException("no entry " + name);
			NPOI.POIFS.FileSystem.Entry child = node.GetEntry(name);
			if (child is NPOI.POIFS.FileSystem.DirectoryNode)
				return new DirectoryNode((NPOI.POIFS.FileSystem.DirectoryNode)child);
			return child.IsDocumentEntry ? new DocumentEntry(child) : new Entry(child);
		}
	}

	public class DocumentInputStream : MemoryStream {
		public DocumentInputStream(DocumentEntry document)
			: base(NPOI.Util.IOUtils.ToByteArray(new NPOI.POIFS.FileSystem.DocumentInputStream((NPOI.POIFS.FileSystem.DocumentEntry)document.entry)), false) {
		}
	}
}
