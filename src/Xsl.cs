/*
 * Turns report XML into PDF in two stages. GetSourceContent streams a template through an
 * XmlReader and copies it to a new XML stream. On the way it hands each element marked
 * code="true", and each text or attribute holding a closed brace pair, to a method compiled at
 * runtime and named from the element path; it also inserts the string table under the root.
 * XmlToPdf then applies an XSLT to get XSL-FO and renders that to PDF. Rendering is split across
 * threads: each thread gets a full copy of the XML in which only its share of the thread sections
 * stays displayed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LanneZa {

    /// <summary>
    /// Signature of the per-cell hook stored on a column; WriteRowCells decides when it runs.
    /// </summary>
    public delegate void OverrideLedgerCellDelegate<P, M>(ReportData<P, M> data, XmlNode cell, LedgerColumn<P, M> column, LedgerDuration duration);

    public delegate void OverrideLedgerRowDelegate<P, M>(ReportData<P, M> data, XmlNode row, LedgerDuration duration);

    public class XslFo {

        /// <summary>
        /// Errors from the transform, the renderer and the dynamic methods are all traced through
        /// this source with event id 1026.
        /// </summary>
        private static readonly TraceSource TS = new TraceSource("Welnotor");

        /// <summary>
        /// Transforms msXml into XSL-FO with trans and renders the FO into a new PDF stream. A
        /// failure in either stage is traced and swallowed, so the caller still gets a stream,
        /// possibly empty or partial.
        /// </summary>
        private static MemoryStream GeneratePdf(System.Xml.Xsl.XslCompiledTransform trans, MemoryStream msXml, ReportImageList imgList, int iThread, bool bDebug, string sOut) {

            MemoryStream msXslFo = new MemoryStream();
            MemoryStream msPdf = new MemoryStream();

            msXml.Seek(0, SeekOrigin.Begin);

            XmlReader xrSource = new XmlTextReader(msXml) { XmlResolver = null };

            try {
                XmlWriter xw = XmlWriter.Create(msXslFo);
                trans.Transform(xrSource, xw);
                if (bDebug) {
                    // In debug mode the FO is saved as sOut, then the thread index, then .fo. With
                    // sOut "rep", thread 2 gives rep2.fo and thread -1 gives rep.fo.
                    FileStream foWriter = new FileStream(String.Format("{0}{1}.fo", sOut, (iThread >= 0 ? iThread.ToString() : "")), FileMode.Create, FileAccess.Write, FileShare.Write);
                    msXslFo.Seek(0, SeekOrigin.Begin);
                    msXslFo.CopyTo(foWriter);
                    foWriter.Close();
                }
            }
            catch (Exception e) {
                TS.TraceEvent(TraceEventType.Error, 1026, e.Message);
                TS.TraceEvent(TraceEventType.Error, 1026, e.StackTrace);
            }

            try {
                ibex4.FODocument foDoc = new ibex4.FODocument();

				// Add images with key
	            if(imgList != null)
	            {
		            // Each image is registered under its key so the FO can refer to it by name.
		            foreach (var item in imgList.Images)
					{
						foDoc.addNamedImage(item.Key, item.Value);
					}
				}

                // Rewound because the transform and the debug copy left the position at the end of
                // the FO.
                msXslFo.Seek(0, SeekOrigin.Begin);
                foDoc.generate(msXslFo, msPdf, false);
            }
            catch (Exception e) {
                TS.TraceEvent(TraceEventType.Error, 1026, e.Message);
                TS.TraceEvent(TraceEventType.Error, 1026, e.StackTrace);
            }

            // The caller's msXml is closed here along with the FO stream.
            msXml.Close();
            msXslFo.Close();

            return (msPdf);
        }

        /// <summary>
        /// Returns one PDF stream per thread, where index i holds thread i's sections in document
        /// order. Thread sections are root children whose threadSection and display attributes are
        /// both true. An element with threadSection true must also carry display, because casting a
        /// missing attribute throws.
        /// </summary>
        public static MemoryStream[] XmlToPdf(System.Xml.Xsl.XslCompiledTransform trans, MemoryStream msXml, ReportImageList imgList, int iMaxThreads, bool bDebug, string sOut) {
            int iCount = 1, iSlices = 0, iCarry = 0;

            msXml.Seek(0, SeekOrigin.Begin);

            XDocument xdXml = XDocument.Load(msXml);
            IEnumerable<XElement> xeSections = xdXml
                .Root
                .Elements()
                .Where(e => ((e.Attribute("threadSection") != null) &&
                             ((bool)e.Attribute("threadSection")) &&
                             (bool)e.Attribute("display")));

            if (xeSections != null) {
                int iTotal = xeSections.Count();
                if (iTotal > 0) {
                    // The thread count is capped at the number of sections. An iMaxThreads of zero
                    // or less means one thread per processor.
                    iCount = Math.Min(iTotal, iMaxThreads > 0 ? iMaxThreads : Environment.ProcessorCount);

                    iSlices = iTotal / iCount;
                    iCarry = iTotal % iCount; // e.g. 14 sections into 4 threads: 3 slices = 12 plus 2 carry to be distributed in 2 threads, one each (12+1;1;1;1)
                    Trace.TraceInformation("Sections to display: {0}, Threads: {1}, Sections per thread: {2}, Sections to be distributed: {3}", iTotal, iCount, iSlices, iCarry);
                }
            }

            MemoryStream[] xmlStreams = new MemoryStream[iCount];
            MemoryStream[] pdfStreams = new MemoryStream[iCount]; // Only one is needed if iCount = 1
            int[] iaThreadLimitLower = new int[iCount], iaThreadLimitUpper = new int[iCount];

            // With no thread sections iCount stays 1, and the whole document is rendered once with
            // thread index -1.
            if (iCount == 1) { // No need to iterate further as there's only one element
                pdfStreams[0] = GeneratePdf(trans, msXml, imgList, -1, bDebug, sOut);
                return (pdfStreams);
            }

            // Build individual xml streams and section limit indexes to be rendered by each thread
            for (int i = 0; i < iCount; i++) {
                // Each thread gets its own full copy of the XML, since each one edits and reloads
                // its document.
                xmlStreams[i] = new MemoryStream((int)msXml.Length);
                msXml.Seek(0, SeekOrigin.Begin);
                msXml.CopyTo(xmlStreams[i]);
                // The ranges are contiguous and inclusive, and the first iCarry threads each take
                // one extra section. For example, 10 sections over 3 threads give 0–3, 4–6 and
                // 7–9.
                iaThreadLimitLower[i] = (i > 0 ? iaThreadLimitUpper[i - 1] + 1 : 0);
                iaThreadLimitUpper[i] = (iaThreadLimitLower[i] + iSlices) - 1;

                if (iCarry > 0) {
                    iaThreadLimitUpper[i]++;
                    iCarry--;
                }

                Trace.TraceInformation("Thread: {0}, Section lower limit: {1}, Section upper limit: {2}, Sections still to be distributed: {3}", i, iaThreadLimitLower[i], iaThreadLimitUpper[i], iCarry);
            }
            // The source stream is no longer needed once every copy is made.
            msXml.Close();

            // Generate PDF for partial XML parts
            Parallel.For(0, iCount, i => {

                Stopwatch sw = new Stopwatch();
                sw.Start();

                xmlStreams[i].Seek(0, SeekOrigin.Begin);
                XDocument xdXmlThread = XDocument.Load(xmlStreams[i]);
                // Uses the same filter as above, so iEnum counts the same sections in the same
                // order and the limits line up.
                IEnumerable<XElement> xeSectionsThread = xdXmlThread
                    .Root
                    .Elements()
                    .Where(e => ((e.Attribute("threadSection") != null) &&
                                 ((bool)e.Attribute("threadSection")) &&
                                 (bool)e.Attribute("display")));
                int iEnum = 0;
                foreach (XElement xeThread in xeSectionsThread) {
                    // Sections outside this thread's range are hidden by setting display to False;
                    // the elements stay in the document.
                    if ((iEnum < iaThreadLimitLower[i]) || (iEnum > iaThreadLimitUpper[i])) {
                        xeThread.Attribute("display").Value = Convert.ToString(false);
                    }
                    iEnum++;
                }

                xmlStreams[i].Seek(0, SeekOrigin.Begin);
                // The stream is emptied first, as the saved content may be shorter than the old.
                xmlStreams[i].SetLength(0);
                xdXmlThread.Save(xmlStreams[i]);

                // trans and imgList are shared by all threads.
                pdfStreams[i] = GeneratePdf(trans, xmlStreams[i], imgList, i, bDebug, sOut);

                sw.Stop();
                if (bDebug) {
                    Trace.TraceInformation("XmlToPdf thread {0} lapse time: {1} ms", i, sw.ElapsedMilliseconds);
                }
            });

            return (pdfStreams);
        }

        /// <summary>
        /// Reads the first element at or after the reader's position into a new document. If that
        /// content is not an element, the method returns null.
        /// </summary>
        private static XmlNode GetStringTable(XmlReader xrST) {
            XmlDocument xd = new XmlDocument();
            XmlNode xnStringTable = null;

            if (xrST.MoveToContent() == XmlNodeType.Element)
                xnStringTable = xd.ReadNode(xrST);

            return (xnStringTable);
        }

        /// <summary>
        /// Traces the message and stack of e, then of each inner exception in turn, outermost
        /// first.
        /// </summary>
        private static void ExploreException(Exception e) {
            if (e == null) return;

            TS.TraceEvent(TraceEventType.Error, 1026, e.Message);
            TS.TraceEvent(TraceEventType.Error, 1026, e.StackTrace);
            ExploreException(e.InnerException);
        }

        /// <summary>
        /// Passes the report data and the current element, read into a new document, to the dynamic
        /// method named by joining the path, such as ReportSummaryTotal for Report, Summary, Total.
        /// The returned nodes stand in for the element. On any exception the name and the exception
        /// chain are traced and null is returned, so the element produces no output.
        /// </summary>
        private static XmlNode[] ProcessElementInCode<P, M>(NSCommon.Dynamic exec, ReportData<P, M> data, XmlReader xr, List<string> namePath) {
            int i;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
            XmlDocument xd = new XmlDocument();
            object[] parameters = new object[2];

            XmlNode xn = xd.ReadNode(xr.ReadSubtree());
            parameters[0] = data;
            parameters[1] = xn;

            // The method name is the element path down to this element, without the single
            // lowercase-letter names that the path leaves out.
            for (i = 0; i < namePath.Count; i++)
                sb.Append(namePath[i]);
            try {
                // The subtree leaves the reader on this element's own last node, so the caller's
                // next Read lands on the node after it.
                return ((XmlNode[])exec.ExecuteMethod("NSDynamic", "NSRuntime", sb.ToString(), parameters));
            }
            catch (Exception e) {
                TS.TraceEvent(TraceEventType.Error, 1026, sb.ToString());
                ExploreException(e);
            }

            return (null);
        }

        /// <summary>
        /// Only a value holding '{' followed later by '}' is sent to the dynamic method named by
        /// the path, along with the report data, the attribute name (null for text) and the value;
        /// the method's string replaces the value. In every other case, including a throw, the
        /// value comes back unchanged: "Total {x}" is sent, "a}b{" is not.
        /// </summary>
        private static string ApplyDynamicContent<P, M>(NSCommon.Dynamic exec, ReportData<P, M> data, List<string> namePath, string attrib, string value) {
            int i;
            int iLeftBracketPos = 0;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);

            iLeftBracketPos = value.IndexOf('{', 0);
            if (iLeftBracketPos >= 0)
                if (value.IndexOf('}', iLeftBracketPos) > iLeftBracketPos) {
                    // Do not create xml fragments with an open curly bracket in an element or attribute text unless they are closed in the same string

                    for (i = 0; i < namePath.Count; i++)
                        sb.Append(namePath[i]);

                    object[] parameters = new object[3];
                    parameters[0] = data;
                    parameters[1] = attrib;
                    parameters[2] = value;
                    try {
                        return ((string)exec.ExecuteMethod("NSDynamic", "NSRuntime", sb.ToString(), parameters));
                    }
                    catch (Exception e) {
                        TS.TraceEvent(TraceEventType.Error, 1026, sb.ToString());
                        ExploreException(e);
                    }
                }

            return (value);
        }

        /// <summary>
        /// namePath keeps one name per open element depth, skipping single lowercase-letter names,
        /// and supplies the dynamic method names. xrST, if given, provides the string table.
        /// </summary>
        public static MemoryStream GetSourceContent<P,M>(NSCommon.Dynamic exec, P appParams, M appData, ReportImageList imgList, XmlReader xr, XmlReader xrST, bool bDebug) {
            MemoryStream ms = new MemoryStream();
            XmlWriter xw;
            XmlWriterSettings wrSettings = null;
            XmlNode xnST = xrST != null ? GetStringTable(xrST) : null;
            XmlNode[] xnResultNodes;
            List<string> namePath = new List<string>(10);
            string sValue;
            int i;

            ReportData<P, M> data = new ReportData<P, M>(appParams, appData, xnST, imgList);

            // Debug output is indented with tabs; otherwise the writer uses default settings.
            if (bDebug) {
                wrSettings = new XmlWriterSettings();
                wrSettings.Indent = true;
                wrSettings.IndentChars = "\t";
            }

            xw = XmlWriter.Create(ms, wrSettings);

            while (xr.Read())
                switch (xr.NodeType) {
                    case XmlNodeType.Element:
                        // Only names other than a single letter a–z join the path, either
                        // overwriting the entry at the current depth or being appended. For
                        // <Report><a><Total>, Total is appended after Report, giving the path
                        // Report, Total.
                        if ((xr.Name.Length != 1) || (xr.Name[0] < 'a') || (xr.Name[0] > 'z')) {
                            if (namePath.Count > xr.Depth)
                                namePath[xr.Depth] = xr.Name;
                            else
                                namePath.Add(xr.Name);
                        }
                        if (xr.HasAttributes) {
                            // Convert.ToBoolean accepts true or false in any case. Any other value
                            // throws out of this method.
                            sValue = xr.GetAttribute("code");
                            // A code="true" element is replaced entirely by the returned nodes.
                            // The break skips writing its start tag, and the reader is left on its
                            // last node, so its end tag is not written either.
                            if ((sValue != null) && (Convert.ToBoolean(sValue))) {
                                // Puts the reader on the element node itself, where the subtree
                                // read must start.
                                xr.MoveToElement();
                                xnResultNodes = ProcessElementInCode(exec, data, xr, namePath);
                                if (xnResultNodes != null)
                                    for (i = 0; i < xnResultNodes.Length; i++)
                                        xnResultNodes[i].WriteTo(xw);
                                // Its end tag is not read either, so its name is taken off the path
                                // here.
                                if ((xr.Name.Length != 1) || (xr.Name[0] < 'a') || (xr.Name[0] > 'z'))
                                    namePath.RemoveAt(namePath.Count - 1);
                                break;
                            }
                        }
                        // Other elements are copied with their prefix and namespace. Each
                        // attribute value, including code="false", passes through
                        // ApplyDynamicContent under its own name.
                        xw.WriteStartElement(xr.Prefix, xr.LocalName, xr.NamespaceURI);
                        if (xr.HasAttributes) {
                            while (xr.MoveToNextAttribute())
                                xw.WriteAttributeString(xr.Prefix, xr.LocalName, xr.NamespaceURI, ApplyDynamicContent(exec, data, namePath, xr.Name, xr.Value));
                            xr.MoveToElement();
                        }
                        // The string table goes in as the first child of the root element.
                        if ((xr.Depth == 0) && (xnST != null)) // Append node here only at comp
                            xnST.WriteTo(xw);
                        if (xr.IsEmptyElement) {
                            xw.WriteEndElement();// Empty code nodes are output as a full element as in <attributes></attributes> anyway, which when processed generates an empty Xml output that must be resolved here
                            // An empty element has no end tag to take its name off the path.
                            if ((xr.Name.Length != 1) || (xr.Name[0] < 'a') || (xr.Name[0] > 'z'))
                                namePath.RemoveAt(namePath.Count - 1);
                        }
                        break;
                    case XmlNodeType.Text:
                        // Text is trimmed before the brace check, so surrounding whitespace is
                        // lost.
                        sValue = xr.Value.Trim();
                        xw.WriteString(ApplyDynamicContent(exec, data, namePath, null, sValue));
                        break;
                    case XmlNodeType.EndElement:
                        // The end tag is always written in full, even when nothing was written
                        // inside the element.
                        xw.WriteFullEndElement();
                        if ((xr.Name.Length != 1) || (xr.Name[0] < 'a') || (xr.Name[0] > 'z'))
                            namePath.RemoveAt(namePath.Count - 1);
                        break;
                    // The XML declaration, named xml, goes through the same processing-instruction
                    // call.
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.XmlDeclaration:
                        xw.WriteProcessingInstruction(xr.Name, xr.Value);
                        break;
                    // Only significant whitespace is kept. Comments, CDATA and other whitespace
                    // match no case and are dropped.
                    case XmlNodeType.SignificantWhitespace:
                        xw.WriteWhitespace(xr.Value);
                        break;
            }

            // Closing flushes the writer. With these settings the memory stream stays open,
            // positioned at its end, so readers must rewind it.
            xw.Close();

            return (ms);
        }
    }
}
