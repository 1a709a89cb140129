namespace RennoVik.SSO.Utils;

/// <summary>
/// ILockable interface is for monitor lock of the instance
/// </summary>
public interface ILockable
{
    /// <summary>
    /// Get a ReadLocker for read lock
    /// </summary>
    /// <remarks>
    /// Recommended to use with using
    /// </remarks>
    /// <returns></returns>
    ReadLocker Lock();
    /// <summary>
    /// Get a ReadLocker for read lock
    /// </summary>
    /// <remarks>
    /// Recommended to use with using
    /// </remarks>
    /// <returns></returns>
    ReadLocker ReadLock();
    /// <summary>
    /// Get a WriteLocker for write lock
    /// </summary>
    /// <remarks>
    /// Recommended to use with using
    /// </remarks>
    /// <returns></returns>
    GameCore.Utils.WriteLocker WriteLock();
}
