/*
 * Holds one process-wide instance that carries the current CAD setting, the active plan and the
 * cloud service, plus a static file index. Assigning Plan passes the new plan's Type to the
 * changedPlan delegate so listeners can react to a plan switch.
 */
using IxbeZo.CadLib;
using IxbeZo.Data.Cloud;
using IxbeZo.Views.Info;
using System;

namespace IxbeZo.Data.Storage {
	public sealed class AppStorage {
		private AppStorage() {
		}

		public delegate void ChangedPlan(PlanType type);

		private static int fileIndex = 1;

		private static AppStorage instance = new AppStorage();
		private CadSetting cadSetting;

		private Plan plan;
		private CloudService cloud;

		public AppStorage.ChangedPlan changedPlan;

		public static AppStorage Instance {
			get { return instance; }
		}

		public static AppStorage GetInstance() { return instance; }

		public static int FileIndex {
			get { return fileIndex; }
			set { fileIndex = value; }
		}

		public CadSetting CadSetting {
			get {
				return cadSetting;
			}
			set {
				cadSetting = value;
			}
		}

		public Plan Plan {
			get {
				return plan;
			}
			set {
				plan = value;
				// The notification fires only when a handler is attached; assigning null while a
				// handler is attached throws when reading Type.
				if (changedPlan != null) {
					changedPlan(plan.Type);
				}
			}
		}

		public CloudService Cloud {
			get {
				return cloud;
			}
			set {
				cloud = value;
			}
		}
	}
}
