/*
 * Turns mind-map XML into an object tree: ParseMap hands the top-level map element to MindMap, and
 * MindMapNode.FromXml calls ParseItem for each XML child.
 */
using System;
using System.Xml;

namespace PocketFreemind
{
  public class MindMapParser
  {
    public static MindMap ParseMap(string xml)
    {
      MindMap ret = null;
      
      XmlDocument d = new XmlDocument();
      // A null resolver keeps LoadXml from fetching external DTDs or entities.
      d.XmlResolver = null;
      d.LoadXml(xml);
      
      foreach (XmlNode n in d.ChildNodes){
        if (n.Name.Equals("map")){
          ret = new MindMap();
          ret.FromXml(n);
          break;
        }
      }
      
      return ret;
    }
    
    public static MindMapItemBase ParseItem(XmlNode node)
    {
      MindMapItemBase ret = null;
      
      switch (node.Name){
        case "node":
          ret = new MindMapNode();
          break;
        // Other elements, text and comments are kept as raw outer XML.
        default:
          ret = new UnknownMapItem();
          break;
      }
      
      if (ret != null) {
        ret.FromXml(node);
      }
      
      return ret;
    }
  }
}
