namespace Backend.Models
{
    /// <summary>
    /// Backed by byte. email, being 0, is the default value.
    /// </summary>
    public enum MessageNotificationTaskType : byte
    {
        //email 通知
        email = 0,
        //sms 通知
        sms = 1,
        //line_notify 通知
        line_notify = 2
    }
}
