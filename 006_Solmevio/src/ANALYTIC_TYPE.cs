using System;

/// <summary>
/// Tutorial analytics of a TutorialSettings step: what is reported (Start or Finish of the
/// tutorial part numbered by the step value) and when (OnStepStart or OnStepEnd of the step).
/// The TUTORIAL_ values combine one of each.
/// </summary>
[Flags]
public enum ANALYTIC_TYPE
{
	None = 0,

	OnStepStart = (1 << 0),
	OnStepEnd = (1 << 1),
	Start = (1 << 2),
	Finish = (1 << 3),

	/// <summary>
	/// A tutorial part starts as its first step starts and finishes as its last step ends.
	/// </summary>
	TUTORIAL_START = (Start | OnStepStart),
	TUTORIAL_END = (Finish | OnStepEnd),

	/// <summary>
	/// Hand-over inside one step: the part before finishes as the step starts, the next part starts
	/// as the step ends.
	/// </summary>
	TUTORIAL_STEP_END = (Finish | OnStepStart),
	TUTORIAL_STEP_START = (Start | OnStepEnd),
}
