using System.IO;

namespace QuadaNex.Client.Wpf.Services.Licensing;

/// <summary>
/// Verrou exclusif inter-processus autour de lecture-modification-écriture du fichier de licence
/// (empêche deux instances du logiciel de persister des états du compteur de génération divergents).
/// Le verrou est posé sur un petit fichier dédié dans le même dossier que la licence.
/// </summary>
public sealed class LicenseFileLock : IDisposable
{
    private FileStream? _stream;

    private LicenseFileLock(FileStream? stream) => _stream = stream;

    /// <summary>Acquiert le verrou, en attendant au plus <paramref name="timeout"/>. Si le verrou n'est pas
    /// acquis dans le délai (ou en cas d'erreur d'accès), retourne un verrou "vide" qui n'empêche rien,
    /// afin de ne jamais bloquer le logiciel faute de pouvoir écrire la licence.</summary>
    public static async Task<LicenseFileLock> AcquireAsync(TimeSpan timeout)
    {
        string path;
        try
        {
            // Any failure while building the path or creating the folder gives an empty lock, so
            // licence handling goes on unlocked.
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mitenia");
            Directory.CreateDirectory(directory);
            path = Path.Combine(directory, "license.lock");
        }
        catch (Exception)
        {
            return new LicenseFileLock(null);
        }

        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            try
            {
                // FileShare.None makes a second open fail with IOException while the file is held,
                // and that failure is the lock itself. DeleteOnClose removes the file when it is
                // released.
                var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None,
                    bufferSize: 1, FileOptions.DeleteOnClose);
                return new LicenseFileLock(stream);
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                // Retries every 200 ms until the deadline. After the deadline, or on any non-IO
                // error, an empty lock is returned instead.
                await Task.Delay(200);
            }
            catch (Exception)
            {
                return new LicenseFileLock(null);
            }
        }
    }

    /// <summary>
    /// Can be called more than once, and also on an empty lock.
    /// </summary>
    public void Dispose()
    {
        _stream?.Dispose();
        _stream = null;
    }
}
