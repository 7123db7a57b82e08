using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CbModel;
using GroupLab.Networking;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CommunityBar.Tests
{
	/// <summary>
	/// A shared-dictionary server on a free port of this machine, and models logged in to it
	/// through the login dialog, their events raised on this thread's message loop.
	/// </summary>
	public class Harness : IDisposable
	{
		public SharedDictionaryServer Server = new SharedDictionaryServer(0);
		public Form Window = new Form();
		private List<MainModel> models = new List<MainModel>();

		public Harness()
		{
			Server.Start();
			GC.KeepAlive(Window.Handle);
		}

		public string Url
		{
			get { return "tcp://localhost:" + Server.Port; }
		}

		/// <summary>
		/// A model on this thread; each named switch (a field MainModel fills from the appSettings)
		/// is turned on.
		/// </summary>
		public MainModel NewModel(params string[] switches)
		{
			MainModel model = new MainModel(new Container());
			model.SynchronizingObject = Window;
			foreach (string name in switches)
			{
				typeof(MainModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, true);
			}
			models.Add(model);
			return model;
		}

		/// <summary>
		/// Answers the next login dialog with OK after putting these values where it reads them
		/// from.
		/// </summary>
		public static void AnswerLogin(string email, string name, string initials, string location, string port)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\VB and VBA Program Settings\\PritavikCommunityBar\\UserProperties");
			key.SetValue("email", email);
			key.SetValue("displayName", name);
			key.SetValue("initials", initials);
			key.SetValue("serverLocation", location);
			key.SetValue("serverName", port);
			System.Windows.Forms.Timer click = new System.Windows.Forms.Timer();
			click.Interval = 100;
			click.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is PromptForLoginForm && form.Visible)
					{
						click.Stop();
						form.AcceptButton.PerformClick();
						return;
					}
				}
			};
			click.Start();
		}

		public static DialogResult Prompt(MainModel model, string email, string name, string initials, string location, string port)
		{
			AnswerLogin(email, name, initials, location, port);
			return model.PromptForLogin();
		}

		/// <summary>
		/// Raises a control's protected event method, as a click or key press on it would.
		/// </summary>
		public static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// The first control of type T below parent (depth first) that match accepts.
		/// </summary>
		public static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T found = c is T && (match == null || match((T)c)) ? (T)c : Find<T>(c, match);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// A control of type T in any open form, such as a tooltip the bar shows.
		/// </summary>
		public static T Shown<T>() where T : Control
		{
			foreach (Form form in Application.OpenForms)
			{
				T found = form as T ?? Find<T>(form);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// A model logged in as email, started, and with its owner active.
		/// </summary>
		public MainModel Login(string email, string name, params string[] switches)
		{
			MainModel model = NewModel(switches);
			bool started = false;
			model.Started += delegate { model.Owner.Activated += delegate { started = true; }; };
			Prompt(model, email, name, name, "localhost", Server.Port.ToString());
			model.Start();
			WaitFor(() => started);
			return model;
		}

		/// <summary>
		/// A plain connection for reading what the programs stored.
		/// </summary>
		public SharedDictionary Observe()
		{
			SharedDictionary sd = new SharedDictionary();
			sd.Url = Url;
			sd.Open();
			return sd;
		}

		/// <summary>
		/// Runs the message loop until condition holds; fails after ten seconds.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					throw new TimeoutException("condition not met");
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Runs the message loop a little, for what should not happen.
		/// </summary>
		public static void Settle()
		{
			DateTime end = DateTime.Now.AddMilliseconds(300);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void Dispose()
		{
			foreach (MainModel model in models)
			{
				model.Stop();
			}
			Server.Stop();
			Window.Dispose();
		}
	}
}
