/*
 * Walks a target's dependency graph depth-first in post-order and hands each target to a visitor.
 * The visitor's virtual methods let subclasses hook in at target, native-target or headers-phase
 * level.
 */
using System;
using System.Collections.Generic;

namespace Sharpie.Xcode.Project.Evaluation {
	// Walks a target: first the targets it depends on (each once), then the target itself.
	public class PBXProjectEvaluator {
		public void Evaluate (PBXTarget target, XCBuildConfiguration configuration, PBXProjectEvaluationVisitor visitor)
		{
			ArgumentNullException.ThrowIfNull (target);
			ArgumentNullException.ThrowIfNull (visitor);
			// One visited set is shared through the whole recursion, so a target reached by two
			// paths is visited once and cycles end.
			Evaluate (target, visitor, new HashSet<PBXTarget> ());
		}

		static void Evaluate (PBXTarget target, PBXProjectEvaluationVisitor visitor, HashSet<PBXTarget> visited)
		{
			if (!visited.Add (target))
				return;
			foreach (var dependency in target.Dependencies)
				Evaluate (dependency, visitor, visited);
			// Called after the dependencies, so every dependency is visited before the target that
			// needs it.
			visitor.VisitTarget (target);
		}
	}

	// By default a target's visit visits its headers build phases.
	public class PBXProjectEvaluationVisitor {
		public virtual void VisitTarget (PBXTarget target)
		{
			// Native targets pass through VisitNativeTarget so an override can intercept them;
			// other targets go straight to their phases.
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
			foreach (var phase in target.HeadersBuildPhases)
				VisitHeadersBuildPhase (phase);
		}

		/// <summary>
		/// Does nothing by default; subclasses override it to read the phase's Files.
		/// </summary>
		public virtual void VisitHeadersBuildPhase (PBXHeadersBuildPhase buildPhase)
		{
		}
	}
}
