using System;
using System.Collections.Generic;


namespace ValteTra.IO
{
    /// <summary>
    /// Node of the parsed file tree; a child links itself into its parent's list when its Parent is
    /// set.
    /// </summary>
    public class FileElement
    {
        private FileError _LastError;
        private FileElement _Parent;
        private List<FileElement> _Children;
        public List<FileElement> Children
        {
            get { return _Children; }
        }
        public FileError LastError
        {
            get { return _LastError; }
            set { _LastError = value; }
        }
        public FileElement Parent
        {
            get { return _Parent; }
            set
            {
                // The field is set before ChildAdd so the new child already points at its parent;
                // setting Parent to null throws here.
                _Parent = value;
                /// IMPORTANT! Parent must be set before adding Child to Parent
                Parent.ChildAdd(this);
            }
        }
        /// <summary>Add child</summary>
        /// <param name="rChild">supplies the child</param>
        /// <remarks>Revised Mar1,17</remarks>
        public void ChildAdd(FileElement rChild)
        {
            _Children.Add(rChild);
        }
        public FileElement()
        {
            _LastError = null;
            _Parent = null;
            _Children = new List<FileElement>();
        }
        /// <summary>Locate descendant</summary>
        /// <remarks>Created Mar3,17</remarks>
        /// <param name="vName">supplies the name</param>
        /// <returns>descendant or null</returns>
        public FileElement LocateDescendant(string vName)
        {
            // === Reserved null indicates not found
            FileElement eReturn = null;
            // === This instance?
            if (GetType().Name == vName)
                eReturn = this;
            else
            {
                foreach (FileElement hChild in Children)
                {
                    eReturn = hChild.LocateDescendant(vName);
                    if (eReturn != null) break;
                }
            }
            return eReturn;

        }
        /// <summary>Locate RawData object</summary>
        /// <returns>RawData object or null</returns>
        /// <remarks>Created Mar9,17</remarks>
        public RawData LocateRawData()
        {
            // === Reserved null indicates not found
            RawData raw = null;
            // The formats are tried in this fixed order and the first found wins; the cast throws
            // if a matching type is not a RawData.
            raw = (RawData)LocateDescendant("NefData");
            if (raw == null) raw = (RawData)LocateDescendant("Rw2Data");
            if (raw == null) raw = (RawData)LocateDescendant("PefData");
            if (raw == null) raw = (RawData)LocateDescendant("DngData");
            if (raw == null) raw = (RawData)LocateDescendant("X3fData");
            if (raw == null) raw = (RawData)LocateDescendant("TifData");
            return raw;
        }
        /// <summary>Walk tree and execute method for each node</summary>
        /// <param name="rThis">supplies starting node</param>
        /// <param name="method">supplies the method to execute</param>
        /// <remarks>Revised Feb28,17</remarks>
        public void WalkTree(ref FileElement rThis, string method)
        {
            string s;
            try
            {
                // The named method is called by reflection with no arguments; a null return throws
                // on ToString and is caught below.
                s = rThis.GetType().InvokeMember(method,
                    System.Reflection.BindingFlags.InvokeMethod, null, rThis, null).ToString();
                s = s.TrimEnd(new char[] { '\n' }).TrimEnd(new char[] { '\r' });
                if (s != "")
                {
                    // === Text string?
                    int i = s.IndexOf('\x0d');
                    if (i < 0) i = s.Length;
                    // === Tab in first line?
                    int j = s.IndexOf('\x09');
                    // Only a tab in the first line is expanded, padding the label to column 30; a
                    // label of 30 or more characters gets no padding.
                    if (j >= 0 && j < i)
                        // === Indent to tab
                        s = s.Substring(0, j) + new string(' ', 30-(j > 30 ? 30 : j)) + s.Substring(j+1);
                    System.Console.WriteLine(s);
                }
            }
            catch (Exception e)
            {
                // === Evidently, just continue
                if (e.Message != "Method '" + rThis.GetType().FullName + "." + method + "' not found.")
                    System.Console.WriteLine(e.InnerException);
            }
            // === Walk down branch
            foreach (FileElement hChild in rThis.Children)
            {
                // The ref parameter needs a local, since a foreach variable cannot be passed by
                // ref.
                FileElement h = hChild;
                WalkTree(ref h, method);
            }
        }// void
    }
}
