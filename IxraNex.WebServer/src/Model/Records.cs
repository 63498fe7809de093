namespace IxraNex.WebServer.Model
{
    /// <summary>
    /// Body of a batch delete: the ids and the delete type, sent as {"task_ids": [...], "type": n}.
    /// </summary>
    public record Records<TIds, TType>(TIds task_ids, TType type);
}
