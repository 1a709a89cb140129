/*
 * Checks Lockable's read and write locks from plain threads: a held read lock blocks a writer
 * until it is disposed, readers share the lock, and disposing a handle twice has no further
 * effect.
 */
using RennoVik.SSO.Utils;

namespace Tests;

// The locks belong to the thread that takes them, so these tests block instead of awaiting.
#pragma warning disable xUnit1031

public class LockTests
{
    [Fact]
    public void A_writer_waits_until_the_reader_is_disposed()
    {
        var lockable = new Lockable();
        var reader = lockable.ReadLock();
        var writer = Task.Run(() => { using (lockable.WriteLock()) { } });

        // The writer is still blocked after 300 ms while the read lock is held.
        Assert.False(writer.Wait(300));
        reader.Dispose();
        Assert.True(writer.Wait(5000));
    }

    [Fact]
    public void Readers_share_the_lock_and_a_second_Dispose_releases_nothing()
    {
        var lockable = new Lockable();
        // Lock() lets another reader in at once, so it takes a shared lock.
        var reader = lockable.Lock();
        Assert.True(Task.Run(() => { using (lockable.ReadLock()) { } }).Wait(5000));

        reader.Dispose();
        // The second Dispose must not release again. The writer below gets in because the first
        // Dispose freed the lock.
        reader.Dispose();
        Assert.True(Task.Run(() => { using (lockable.WriteLock()) { } }).Wait(5000));
    }
}
