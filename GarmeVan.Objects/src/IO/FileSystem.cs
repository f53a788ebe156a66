/*
 * Exposes System.IO file and directory operations to callers that identify each reply by a numeric
 * callback ID, which the object model resolves. Each operation runs synchronously and then reports
 * through that callback. On success it passes a null error and the result, if any. On failure it
 * passes the exception's full text as the error. Exists is the exception: it answers directly. The
 * only state kept is the object model reference, so calls can come in any order, and Dispose does
 * nothing.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects.IO
{
    using IO = global::System.IO;

    public class FileSystem : IFileSystem, IDisposable
    {
        private IObjectModel objectModel;

        public FileSystem(IObjectModel objectModel)
        {
            this.objectModel = objectModel;
        }

        public bool Exists(string path)
        {
            // Answers directly rather than through a callback. It returns false for directories,
            // and File.Exists also returns false for an invalid path or missing permission instead
            // of throwing.
            return IO.File.Exists(path);
        }

        public void ReadTextFile(string path, int callbackID)
        {
            try
            {
                // The whole file is read into one string. A missing file or an access failure
                // lands in the catch and is reported as the error argument.
                string result = IO.File.ReadAllText(path);
                this.objectModel.InvokeCallback(callbackID, null, result);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString(), null);
            }
        }

        public void WriteTextFile(string path, string text, bool append, int callbackID)
        {
            try
            {
                // With append the text goes to the end of the file, which is created if it is
                // absent; otherwise the file is created or overwritten.
                if (append)
                {
                    IO.File.AppendAllText(path, text);
                }
                else
                {
                    IO.File.WriteAllText(path, text);
                }
                // Success carries no result value, only the null error.
                this.objectModel.InvokeCallback(callbackID, (object)null);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString(), null);
            }
        }
        public void Remove(string path, int callbackID)
        {
            try
            {
                // File.Delete does not throw when the file is missing, so removing an absent file
                // is reported as success.
                IO.File.Delete(path);
                this.objectModel.InvokeCallback(callbackID, (object)null);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString());
            }
        }
        public void Rename(string path, string dest, int callbackID)
        {
            try
            {
                // Move throws if dest already exists, and that exception's text becomes the
                // callback's error.
                IO.File.Move(path, dest);
                this.objectModel.InvokeCallback(callbackID, (object)null);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString());
            }
        }
        public void Copy(string path, string dest, int callbackID)
        {
            try
            {
                // No overwrite flag is passed, so an existing dest makes Copy throw and the error
                // reaches the callback.
                IO.File.Copy(path, dest);
                this.objectModel.InvokeCallback(callbackID, (object)null);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString());
            }
        }
        public void List(string path, int callbackID)
        {
            try
            {
                // Returns full paths of the files directly inside path only; subdirectories and
                // their contents are not listed.
                var files = IO.Directory.GetFiles(path);
                this.objectModel.InvokeCallback(callbackID, null, files);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString(), null);
            }
        }
        public void CreateDirectory(string path, int callbackID)
        {
            try
            {
                // A directory that already exists is not an error, and missing parent directories
                // are created along the way.
                IO.Directory.CreateDirectory(path);
                this.objectModel.InvokeCallback(callbackID, (object)null);
            }
            catch (Exception ex)
            {
                this.objectModel.InvokeCallback(callbackID, ex.ToString());
            }
        }

        public void Dispose()
        {
        }
    }
}
