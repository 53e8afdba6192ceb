/*
 * Builds a flat list of tree nodes from a semicolon-separated export whose records are
 * CRLF-separated fields led by a record kind. Root, inner and data point rows are read in file
 * order, and data point rows are linked to models loaded through
 * DataPointImporter.ImportDataPoints from a second file. A node whose parent's name contains one
 * of four marker phrases is attached to that parent's own parent, and marker nodes are removed at
 * the end, so marker levels vanish from the tree. Parents are searched only among nodes already
 * read, so a parent record must come before its children.
 */
using DBImporter.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DBImporter.Importer
{
    public class DataPointTreeImporter
    {
        public static List<TreeNodeModel> ImportDeviceTree(out string err,string path,string dataPointsPath)
        {
            err = "";
            List<TreeNodeModel> nodes = new List<TreeNodeModel>();
            // A missing file gives an empty list, since the filter below then runs over no nodes.
            if(File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path, Encoding.Default, true))
                {
                    string text = sr.ReadToEnd();
                    sr.Close();

                    // Splitting matches DataPointImporter: once TrimStart drops the line break
                    // left after the previous semicolon, attributes[0] is the record kind.
                    string[] nodeTexts = Regex.Split(text, ";");
                    
                    string datapointErr;
                    // The data point file is parsed once per call, before any node is read; its
                    // error text is not used.
                    List<DataPointModel> dPoints =  DataPointImporter.ImportDataPoints(out datapointErr, dataPointsPath);

                    foreach (var node in nodeTexts)
                    {
                        string[] attributes = Regex.Split(node.TrimStart(), "\r\n");
                        try
                        {
                            
                            var n = new TreeNodeModel();
                            if(attributes[0] == "DARSTELLUNG") //on top of the tree, there is no parent
                            {
                                /*
DARSTELLUNG
Adresse
Text
Param1
*/
                                n.Adress = attributes[1];
                                // Root rows carry only address, text and one parameter, which is
                                // stored in Param0; ParentAdress stays null.
                                n.Name = attributes[2];
                                n.Param0 = attributes[3];
                                nodes.Add(n);
                            }
                            else if(attributes[0] == "DARSTELLUNGSZEILE") //normal, upper node, both have a parent adress, which already got all the information
                            {
                                /*
DARSTELLUNGSZEILE
Adresse
Adresse Übergeordneter Knoten
Text
Param0
Param1
Typ
Inhalt
                                */
                                n.Adress = attributes[1];
                                n.ParentAdress = attributes[2];
                                n.Name = attributes[3];
                                n.Param0 = attributes[4];
                                n.Param1 = attributes[5];

                                if (n.ParentAdress != null)
                                {
                                    // FirstOrDefault returns the earliest node read with that
                                    // address; if none precedes this record, parent is null, the
                                    // Name check throws and the record is dropped by the catch.
                                    var parent = nodes.Where(l => l.Adress == n.ParentAdress).FirstOrDefault();
                                    // Example: root A, marker row B under A, and row C under B; C
                                    // matches here, B has parent A, so C is re-pointed to A, and B
                                    // itself is removed by the final filter.
                                    if (parent.Name.Contains("Ab Wert") ||
                                        parent.Name.Contains("Anzahl Heizungszonen") ||
                                        parent.Name.Contains("Anzahl WW-Kreise") ||
                                        parent.Name.Contains("Anzahl Kessel"))
                                    {
                                        if (parent.ParentAdress != null)
                                        {
                                            // Looks up the same address as parent, so helper is
                                            // the direct parent again.
                                            var helper = nodes.Where(l => l.Adress == n.ParentAdress).FirstOrDefault();
                                            if (helper.Name.Contains("Ab Wert") ||
                                                helper.Name.Contains("Anzahl Heizungszonen") ||
                                                helper.Name.Contains("Anzahl WW-Kreise") ||
                                                helper.Name.Contains("Anzahl Kessel"))
                                            {
                                                // The lift is one level only: grandParent is the
                                                // marker's parent whatever its own name, and if it
                                                // is not found the node keeps pointing at the
                                                // marker.
                                                var grandParent = nodes.Where(l => l.Adress == helper.ParentAdress).FirstOrDefault();
                                                if (grandParent != null)
                                                {
                                                    n.ParentAdress = grandParent.Adress;
                                                }

                                            }
                                            else if (helper != null)
                                            {
                                                n.ParentAdress = helper.Adress;
                                            }
                                            
                                        }
                                    }
                                }
                                // Nodes are appended in file order, which is both the order the
                                // lookups search and the order of the returned list.
                                nodes.Add(n);
                                
                            }
                            else if(attributes[0] == "DATENPUNKTZEILE") //branching node at the bottom, has a parent adress as well and a datapoint
                            {
                                /*
DATENPUNKTZEILE             
Adresse                     
Adresse Übergeordneter Knoten
Text                        
Param0                      
Param1                      
Datenpunkt
                                */
                                n.Adress = attributes[1];
                                n.ParentAdress = attributes[2];
                                n.Name = attributes[3];
                                n.Param0 = attributes[4];
                                n.Param1 = attributes[5];
                                // Index 6 holds the reference name matched against
                                // DataPointModel.NameRef below.
                                n.DataPointRefName = attributes[6];

                                // Each row scans all loaded data points; with no match DataPoint
                                // stays null while DataPointRefName is kept.
                                var dPoint = dPoints.Where(l => l.NameRef == n.DataPointRefName).FirstOrDefault();
                                if (dPoint != null)
                                {
                                    n.DataPoint = dPoint;
                                }
                                
                                    
                                    //searches parent node and checks, if it contains a name or a parent name, from datapoints without a value like heating zone count
                                    //there is also data missing from the parent node, so the attribute also gets searched in the lower level
                                    if(n.ParentAdress != null)
                                    {
                                        // Same lifting as for inner rows, so a data point row
                                        // under a marker node ends up under the marker's parent.
                                        var parent = nodes.Where(l => l.Adress == n.ParentAdress).FirstOrDefault();
                                        if (parent.Name.Contains("Ab Wert") ||
                                        parent.Name.Contains("Anzahl Heizungszonen") ||
                                        parent.Name.Contains("Anzahl WW-Kreise") ||
                                        parent.Name.Contains("Anzahl Kessel"))
                                        {
                                            if (parent.ParentAdress != null)
                                            {
                                                var helper = nodes.Where(l => l.Adress == n.ParentAdress).FirstOrDefault();
                                                if (helper.Name.Contains("Ab Wert") ||
                                                            helper.Name.Contains("Anzahl Heizungszonen") ||
                                                            helper.Name.Contains("Anzahl WW-Kreise") ||
                                                            helper.Name.Contains("Anzahl Kessel"))
                                                {
                                                    var grandParent = nodes.Where(l => l.Adress == helper.ParentAdress).FirstOrDefault();
                                                    if (grandParent != null)
                                                    {
                                                        n.ParentAdress = grandParent.Adress;
                                                    }

                                                }
                                                else if (helper != null)
                                                {
                                                    n.ParentAdress = helper.Adress;
                                                }
                                            }
                                              
                                        }
                                    }

                                    nodes.Add(n);
                                
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            // Marker nodes are filtered only after every row is read, because later rows still
            // have to find them by address; the kept nodes stay in file order.
            var keptNodes = new List<TreeNodeModel>();
            for(int i = 0; i < nodes.Count; i++)
            {
                if(!(nodes[i].Name.Contains("Ab Wert") || nodes[i].Name.Contains("Anzahl Heizungszonen") || nodes[i].Name.Contains("Anzahl WW-Kreise") || nodes[i].Name.Contains("Anzahl Kessel")))
                    keptNodes.Add(nodes[i]);
            }

            return keptNodes;
        }
    }
}
