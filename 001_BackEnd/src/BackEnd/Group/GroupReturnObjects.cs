namespace BackEnd.Group
{
    /// <summary>The group list (Backend.Group.Table.Get); the next page starts at LastEvaluatedKeyString().</summary>
    public class BackendGroupReturnObject : BackendReturnObject { }

    /// <summary>The caller's own group (Backend.Group.Get).</summary>
    public class BackendMyGroupReturnObject : BackendReturnObject { }

    /// <summary>The members of one group (Backend.Group.Member.Get); paged like the group list.</summary>
    public class BackendGroupMemberReturnObject : BackendReturnObject { }
}
