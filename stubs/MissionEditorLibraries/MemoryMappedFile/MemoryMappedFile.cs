// Stand-in for the maker's MemoryMappedFile library (not to be had): a file mapped read-only to a
// pointer, handing on to System.IO.MemoryMappedFiles.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace MemoryMappedFile
{
	public unsafe class MemoryMappedFile : IDisposable
	{
		System.IO.MemoryMappedFiles.MemoryMappedFile m_file;
		MemoryMappedViewAccessor m_view;
		byte* m_pointer;

		public MemoryMappedFile(string fileName)
		{
			long length = new FileInfo(fileName).Length;
			m_file = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateFromFile(File.OpenRead(fileName), null, 0, MemoryMappedFileAccess.Read, null, HandleInheritability.None, false);
			m_view = m_file.CreateViewAccessor(0, length, MemoryMappedFileAccess.Read);
			m_view.SafeMemoryMappedViewHandle.AcquirePointer(ref m_pointer);
			m_pointer += m_view.PointerOffset;
		}

		/// <summary>The first byte of the file.</summary>
		public IntPtr Pointer { get { return new IntPtr(m_pointer); } }

		public void Dispose()
		{
			if (m_view != null)
			{
				m_view.SafeMemoryMappedViewHandle.ReleasePointer();
				m_view.Dispose();
				m_file.Dispose();
				m_view = null;
				m_file = null;
				m_pointer = null;
			}
		}
	}
}
