/*
 * Tests the editing base classes and the thread-aware collection used by the view models.
 * ItemViewModelBase tracks edits made on its Data object against a baseline, reports HasChanges,
 * and restores the baseline on UndoChanges. AnimalEditor wires one item into
 * ViewModelBaseExtendedBase through three overrides, so HasChangesPromptSave can open the editor's
 * MessageBoxViewModel and act on the answer. Cancel keeps the edit and returns false, Yes calls
 * SaveChanges, No calls UndoChanges, and with nothing changed no box opens. The last test builds a
 * ThreadSafeObservableCollection while a counting SynchronizationContext is current. It then
 * checks that adds from pool threads raise CollectionChanged on that context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RalreTra.Helpers;
using RalreTra.MessageBoxControl.ViewModels;
using RalreTra.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part033
{
	public class ViewModelTests
	{
		public class Animal
		{
			public string Name { get; set; }
			public int Age { get; set; }
		}

		/// <summary>
		/// An editor over one item, as the lab's editing windows hold them.
		/// </summary>
		private class AnimalEditor : ViewModelBaseExtendedBase
		{
			public readonly ItemViewModelBase<Animal> Item = new ItemViewModelBase<Animal>(new Animal { Name = "Ewe", Age = 2 });
			/// <summary>
			/// Counts SaveChanges calls so the test can tell a Yes answer from a No.
			/// </summary>
			public int Saves;

			protected override bool HasChanges() { return Item.HasChanges; }
			/// <summary>
			/// Passing the current Data to UpdateData makes it the new baseline, so HasChanges
			/// turns false after a save.
			/// </summary>
			protected override Task<bool> SaveChanges() { Saves++; Item.UpdateData(Item.Data); return Task.FromResult(true); }
			/// <summary>
			/// Task.FromResult(0) serves as an already finished Task.
			/// </summary>
			protected override Task UndoChanges() { Item.UndoChanges(); return Task.FromResult(0); }
			/// <summary>
			/// Public so the test can reach the protected HasChangesPromptSave.
			/// </summary>
			public Task<bool> Prompt() { return HasChangesPromptSave(); }
		}

		[Fact]
		public void An_item_edit_is_tracked_and_undone_with_change_notices()
		{
			var item = new ItemViewModelBase<Animal>(new Animal { Name = "Ewe", Age = 2 });
			var raised = new List<string>();
			item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			// The edit goes straight to Data, not through the item, yet HasChanges is expected to
			// see it.
			item.Data.Age = 3;
			Assert.True(item.HasChanges);

			item.UndoChanges();
			Assert.False(item.HasChanges);
			Assert.Equal(2, item.Data.Age);
			// UndoChanges is expected to raise notices for both Data and HasChanges so bound views
			// refresh.
			Assert.Contains("Data", raised);
			Assert.Contains("HasChanges", raised);
		}

		[Fact]
		public async Task Leaving_an_editor_with_changes_asks_to_save_Cancel_stays_No_undoes_Yes_saves()
		{
			var editor = new AnimalEditor();
			editor.Item.Data.Name = "Ram";

			// Not awaited yet: the task stays pending until the box is answered, which the asserts
			// below rely on.
			var asked = editor.Prompt();
			Assert.True(editor.MessageBoxViewModel.IsOpen);
			Assert.True(editor.MessageBoxViewModel.ShowCancel);
			editor.MessageBoxViewModel.Answer(MessageResult.Cancel);
			// Cancel returns false, meaning stay in the editor, and keeps "Ram".
			Assert.False(await asked);
			Assert.Equal("Ram", editor.Item.Data.Name);

			asked = editor.Prompt();
			editor.MessageBoxViewModel.Answer(MessageResult.Yes);
			// Yes saves once, and the save's UpdateData clears HasChanges.
			Assert.True(await asked);
			Assert.Equal(1, editor.Saves);
			Assert.False(editor.Item.HasChanges);

			editor.Item.Data.Name = "Hogget";
			asked = editor.Prompt();
			editor.MessageBoxViewModel.Answer(MessageResult.No);
			Assert.True(await asked);
			// No undoes to the last saved value "Ram", not the first value "Ewe", because the Yes
			// above made "Ram" the baseline.
			Assert.Equal("Ram", editor.Item.Data.Name);
			Assert.Equal(1, editor.Saves);

			// With nothing changed the prompt returns true at once and opens no box.
			Assert.True(await editor.Prompt());
			Assert.False(editor.MessageBoxViewModel.IsOpen);
		}

		[Fact]
		public async Task A_message_box_answers_with_the_button_chosen()
		{
			var box = new MessageBoxViewModel();
			var raised = new List<string>();
			box.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			var answer = box.DisplayMessage("Please Insert a Cassette", "Insert Cassette", MessageButton.OkCancel);
			Assert.True(box.IsOpen);
			// OkCancel shows only the Ok and Cancel buttons.
			Assert.True(box.ShowOk && box.ShowCancel && !box.ShowYes && !box.ShowNo);
			Assert.Null(box.MessageBoxResult);
			Assert.False(answer.IsCompleted);

			box.OkCommand.Execute();
			Assert.Equal(MessageResult.Ok, await answer);
			Assert.Equal(MessageResult.Ok, box.MessageBoxResult);
			Assert.False(box.IsOpen);
			Assert.Contains("IsOpen", raised);
			Assert.Contains("Message", raised);
		}

		/// <summary>
		/// Stands for a window's UI thread: runs what is sent to it and counts it.
		/// </summary>
		private class CountingContext : SynchronizationContext
		{
			public int Sent;
			public override void Send(SendOrPostCallback d, object state)
			{
				// One thing at a time, as on a real UI thread.
				lock (this)
				{
					Sent++;
					var previous = Current;
					// Makes this context current while the callback runs, so the handler sees it
					// as SynchronizationContext.Current.
					SetSynchronizationContext(this);
					try { d(state); }
					finally { SetSynchronizationContext(previous); }
				}
			}
		}

		[Fact]
		public async Task A_thread_safe_collection_tells_of_changes_made_elsewhere_on_its_own_thread()
		{
			var ui = new CountingContext();
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(ui);
			ThreadSafeObservableCollection<string> paths;
			try
			{
				// Created while ui is current, so the collection is expected to keep that context
				// for its notices.
				paths = new ThreadSafeObservableCollection<string>();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
			var seenOn = new List<SynchronizationContext>();
			// Records which context is current as each change notice arrives.
			paths.CollectionChanged += (s, e) => seenOn.Add(SynchronizationContext.Current);

			await Task.Run(() => paths.Add("image1.png"));
			// Two adds run concurrently on pool threads. The asserts expect three items and three
			// notices, each seen on ui.
			await Task.WhenAll(Task.Run(() => paths.Add("image2.png")), Task.Run(() => paths.Add("image3.png")));

			Assert.Equal(3, paths.Count);
			Assert.Equal(3, seenOn.Count);
			Assert.All(seenOn, c => Assert.Same(ui, c));
		}
	}
}
