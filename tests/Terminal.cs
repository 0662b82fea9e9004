using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Tests
{
	/// <summary>
	/// Each test gets its own WINDIR, where csdemo.ini and the controllers' flash live, and
	/// answers the dialog stand-in's prompts on standard input, as a user at the terminal would.
	/// </summary>
	public class Terminal : IDisposable
	{
		[DllImport("libc")] static extern int open(string path, int flags, int mode);
		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int close(int fd);
		[DllImport("libc")] static extern int fflush(IntPtr stream);

		protected readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public Terminal()
		{
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("WINDIR", dir);
			Answer("");
		}

		public virtual void Dispose()
		{
			Directory.Delete(dir, true);
		}

		protected string FileText(string name)
		{
			return File.ReadAllText(Path.Combine(dir, name));
		}

		/// <summary>
		/// Points fd at the file. The test host may start with standard input closed, so an fd
		/// that open gives as 0 is kept, lest another file (such as the X connection) take it.
		/// </summary>
		void Redirect(string name, int fd, int flags)
		{
			int file = open(Path.Combine(dir, name), flags, 0x1a4);
			if (file != fd)
			{
				dup2(file, fd);
				close(file);
			}
		}

		/// <summary>
		/// The lines that the dialogs read next; after them, input ends, which cancels.
		/// </summary>
		protected void Answer(string lines)
		{
			File.WriteAllText(Path.Combine(dir, "answers"), lines);
			Redirect("answers", 0, 0);
		}

		/// <summary>
		/// What the dialogs print while action runs.
		/// </summary>
		protected string Output(Action action)
		{
			int saved = dup(1);
			Redirect("output", 1, 0x241 /* O_WRONLY | O_CREAT | O_TRUNC */);
			try
			{
				action();
			}
			finally
			{
				fflush(IntPtr.Zero);
				dup2(saved, 1);
				close(saved);
			}
			return FileText("output");
		}
	}
}
