namespace IxraNex.WebServer.Model
{
    /// <summary>
    /// State of a video translation or export task; negative states are failures.
    /// </summary>
    public enum TargetTranslationStatus
    {
        TranslateSucess = 1
    }

    /// <summary>
    /// Step of a video translation task that a state belongs to.
    /// </summary>
    public enum TargetTranslationStep
    {
        ExportVideo = 4
    }

    /// <summary>
    /// State of a single-subtitle translation; the overtime error is a negative state that is
    /// still polled, unlike the failed state -1.
    /// </summary>
    public enum SingleSubtitleTranslateStatus
    {
        Sucess = 1,
        OvertimeError = -2
    }
}
