/*
 * Wraps a single thread, created in the constructor, that runs the subclass's RunThread.
 * SetApartmentState must come before Start, and a second Start throws. Abort discards any
 * exception the abort raises.
 */
using System.Threading;
using System.Security.Permissions;

namespace quasanix.purifier_api.Utils
{
	public abstract class ThreadBase
	{
		protected Thread thread_;
		public bool IsAlive
		{
			get { return thread_.IsAlive; }
		}

		protected ThreadBase()
		{
			thread_ = new Thread(new ThreadStart(RunThread));
		}

		public virtual void Start()
		{
			thread_.Start();
		}

		public void Join()
		{
			thread_.Join();
		}

		public void SetApartmentState(ApartmentState state)
		{
			thread_.SetApartmentState(state);
		}

		[SecurityPermission(SecurityAction.Demand, ControlThread = true)]
		public void Abort()
		{
			try
			{
				thread_.Abort();
			}
			catch { }
		}

		public abstract void RunThread();
	}
}
