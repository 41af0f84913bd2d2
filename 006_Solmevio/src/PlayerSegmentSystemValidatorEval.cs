[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public class PlayerSegmentSystemValidatorEval : PlayerSegmentSystemValidator
	{
		public string m_sCommand;

		public PlayerSegmentSystemValidatorEval()
		{
		}
		
		/// <summary>
		/// Runs m_sCommand through RenrenorEval whenever the cache expires. The command is the
		/// validator's XML body.
		/// </summary>
		public override object GetValue()
		{
			return RenrenorEval.Eval(m_sCommand, RenrenorEval.EVAL_OPTIONS.NONE);
		}

		public override string DebuggerDisplay { get { return string.Format("Name=\"{0}\", Command = \"{1}\"", this.m_sName, this.m_sCommand); } }
	}
