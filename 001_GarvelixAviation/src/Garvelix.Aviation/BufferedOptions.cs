using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A base class for options which raises <see cref="OptionsChanged"/> when an option changes, once for all the
	/// changes made between <see cref="BeginChanges"/> and <see cref="EndChanges"/>.
	/// </summary>
	public abstract class BufferedOptions
	{
		/// <summary>
		/// Depth of nested open batches. At zero, a change is announced at once.
		/// </summary>
		private int changesDepth;
		private bool changed;

		/// <summary>
		/// Occurs when the options changed.
		/// </summary>
		public event EventHandler OptionsChanged;

		/// <summary>
		/// Starts a batch of changes: <see cref="OptionsChanged"/> is held back until the matching <see cref="EndChanges"/>.
		/// Batches may be nested.
		/// </summary>
		protected void BeginChanges()
		{
			changesDepth++;
		}

		/// <summary>
		/// Ends a batch of changes, raising <see cref="OptionsChanged"/> once if the outermost batch changed an option.
		/// </summary>
		protected void EndChanges()
		{
			changesDepth--;
			if (changesDepth == 0 && changed)
			{
				// Cleared before the event is raised, so a change made by a handler is announced
				// on its own rather than lost.
				changed = false;
				if (OptionsChanged != null)
					OptionsChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Notes that an option changed: raises <see cref="OptionsChanged"/> at once, or at the end of the current batch.
		/// </summary>
		protected void NotifyPropertyChanged()
		{
			// Inside a batch, any number of changes become one event at the outermost EndChanges.
			if (changesDepth != 0)
				changed = true;
			else if (OptionsChanged != null)
				OptionsChanged(this, EventArgs.Empty);
		}
	}
}
