namespace ElraLia.Core
{
    /// <summary>
    /// Progress report of a staged run (preparation, launch, follow-up): the overall values plus
    /// the current stage's prompt and bar. Shown by ProgressFormStaged.
    /// </summary>
    public class ProgressStateStaged : ProgressState
    {
        public string StagePrompt { get; set; }
        public int StageMin { get; set; }
        public int StageMax { get; set; }
        public double StagePercent { get; set; }
        public bool StageIsIndeterminate { get; set; }
    }
}
