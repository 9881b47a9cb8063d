using System;
using System.Collections.Generic;

namespace Sharpie.Xcode.Project.Evaluation {
	/// <summary>
	/// Walks a target: first the targets it depends on (each once), then the target itself.
	/// </summary>
	public class PBXProjectEvaluator {
		public XcodeProject Project { get; }

		public PBXProjectEvaluator (XcodeProject project)
		{
			Project = project;
		}

		public void Evaluate (PBXTarget target, XCBuildConfiguration configuration, PBXProjectEvaluationVisitor visitor)
		{
			if (target == null)
				throw new ArgumentNullException (nameof (target));
			if (visitor == null)
				throw new ArgumentNullException (nameof (visitor));
			Evaluate (target, configuration?.Name, visitor, new HashSet<PBXTarget> ());
		}

		void Evaluate (PBXTarget target, string configurationName, PBXProjectEvaluationVisitor visitor, HashSet<PBXTarget> visited)
		{
			if (!visited.Add (target))
				return;
			foreach (var dependency in target.Dependencies)
				Evaluate (dependency, configurationName, visitor, visited);
			visitor.Configuration = target.GetConfiguration (configurationName) ?? target.GetDefaultConfiguration ();
			visitor.VisitTarget (target);
		}
	}

	/// <summary>
	/// Visits a target and its build phases. Only VisitTarget and VisitNativeTarget do anything
	/// by default: they visit the build phases.
	/// </summary>
	public class PBXProjectEvaluationVisitor {
		/// <summary>
		/// The configuration of the target being visited.
		/// </summary>
		public XCBuildConfiguration Configuration { get; internal set; }

		public virtual void VisitTarget (PBXTarget target)
		{
			if (target is PBXNativeTarget nativeTarget)
				VisitNativeTarget (nativeTarget);
			else
				VisitBuildPhases (target);
		}

		public virtual void VisitNativeTarget (PBXNativeTarget target)
		{
			VisitBuildPhases (target);
		}

		protected void VisitBuildPhases (PBXTarget target)
		{
			foreach (var phase in target.BuildPhases) {
				switch (phase) {
				case PBXHeadersBuildPhase headers: VisitHeadersBuildPhase (headers); break;
				case PBXSourcesBuildPhase sources: VisitSourcesBuildPhase (sources); break;
				case PBXFrameworksBuildPhase frameworks: VisitFrameworksBuildPhase (frameworks); break;
				case PBXResourcesBuildPhase resources: VisitResourcesBuildPhase (resources); break;
				case PBXCopyFilesBuildPhase copyFiles: VisitCopyFilesBuildPhase (copyFiles); break;
				case PBXShellScriptBuildPhase script: VisitShellScriptBuildPhase (script); break;
				}
			}
		}

		public virtual void VisitHeadersBuildPhase (PBXHeadersBuildPhase buildPhase)
		{
		}

		public virtual void VisitSourcesBuildPhase (PBXSourcesBuildPhase buildPhase)
		{
		}

		public virtual void VisitFrameworksBuildPhase (PBXFrameworksBuildPhase buildPhase)
		{
		}

		public virtual void VisitResourcesBuildPhase (PBXResourcesBuildPhase buildPhase)
		{
		}

		public virtual void VisitCopyFilesBuildPhase (PBXCopyFilesBuildPhase buildPhase)
		{
		}

		public virtual void VisitShellScriptBuildPhase (PBXShellScriptBuildPhase buildPhase)
		{
		}
	}
}
