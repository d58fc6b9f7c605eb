using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PocketFreemind
{
  public class MindMapNode : MindMapItemBase
  {
    protected List<MindMapItemBase> _Items = new List<MindMapItemBase>();
    protected Dictionary<string, string> _Attributes = new Dictionary<string, string>();
    
    private static readonly Random _Random = new Random();
    
    public MindMapNode()
    {
      // The random ID is overwritten when FromXml runs, since it clears all attributes first; only
      // nodes built in code keep it. One shared generator keeps nodes made together apart.
      _Attributes.Add("ID", "Freemind_Link_"+_Random.Next().ToString());
    }
    
    public string ID
    {
      get {
        string result = "";
        
        if (_Attributes.ContainsKey("ID")) {
          result = _Attributes["ID"];
        }
        
        return result;
      }
    }
    
    public string Text
    {
      get {
        string result = "";
        
        if (_Attributes.ContainsKey("TEXT")) {
          result = _Attributes["TEXT"];
        }
        
        return result;
      }
      set {
        if (_Attributes.ContainsKey("TEXT")) {
          _Attributes["TEXT"] = value;
        }
        else {
          _Attributes.Add("TEXT", value);
        }
      }
    }
    
    public bool Folded
    {
      get {
        bool result = false;

        if (_Attributes.ContainsKey("FOLDED")){
          // Case is ignored, so "True" and "TRUE" both count as folded; a missing attribute means
          // unfolded.
          result = _Attributes["FOLDED"].ToUpper().Equals("TRUE");
        }

        return result;
      }
      set {
        // If we're folding a node this yields FOLDED="true"
        // If we're unfolding we just remove the attribute all together.
        
        if (value)
        {
          // If the folded attribute already exists we just need to set it to true,
          // else we need to add it.
          if (_Attributes.ContainsKey("FOLDED"))
          {
            // Freemind only writes the folded attribute if it is true.
            // The decision is based on the node itself, not the children.
            // I.e. There no node of the same parent will have a FOLDED="false"
            _Attributes["FOLDED"] = "true";
          }
          else
          {
            _Attributes.Add("FOLDED", "true");
          }
        }
        else
        {
          if (_Attributes.ContainsKey("FOLDED"))
          {
            // The folded attribute already exists, but unfolding is a false,
            // freemind doesn't write a folded=false on the node. So remove it.
            _Attributes.Remove("FOLDED");
          }
        }
      }
    }

    
    /// <summary>
    /// Setting null stores an empty list, so ToXml and FirstChild never see a null list.
    /// </summary>
    public List<MindMapItemBase> Items
    {
      get {
        return _Items;
      }
      set {
        _Items = value;
        
        if (_Items==null)
        {
          _Items = new List<MindMapItemBase>();
        }
      }
    }
    
    public MindMapItemBase FirstChild {
      get {
        MindMapItemBase result = null;
        
        if (this.Items.Count>0){
          result = this.Items[0];
        }
        
        return result;
      }
    }
    
    public MindMapItemBase LastChild {
      get {
        MindMapItemBase result = null;
        
        if (this.Items.Count>0){
          result = this.Items[this.Items.Count-1];
        }
        
        return result;
      }
    }
    
    
    public override string ToXml()
    {
      StringWriter sb = new StringWriter();
      XmlTextWriter x = new XmlTextWriter(sb);
      
      x.WriteStartElement("node");
      
      // Write Attributes
      foreach (string key in _Attributes.Keys){
        x.WriteStartAttribute(key);
        // Values are encoded here and written raw, so the writer does not escape them a second
        // time.
        x.WriteRaw(XmlEncode(_Attributes[key]));
        x.WriteEndAttribute();
      }
      

      // Child items
      if (_Items.Count > 0)
      {
        // Children are only written on their own lines when there are any, so a leaf stays a
        // single element.
        x.WriteRaw("\n");
        foreach (MindMapItemBase m in _Items)
        {
          // Each child returns finished XML text, written raw so its markup is kept as is.
          x.WriteRaw(m.ToXml());
        }
      }

      x.WriteEndElement();
      // Every node ends with a newline, which keeps one element per line in the saved file.
      x.WriteRaw("\n");
      x.Flush();
      
      return sb.ToString();
    }
    
    public override void FromXml(XmlNode node)
    {
      // Clearing first makes a repeated FromXml replace the node's contents rather than add to
      // them.
      _Attributes.Clear();
      _Items.Clear();
      
      // Parse Attributes First
      foreach(XmlAttribute a in node.Attributes){
        // Attribute order is kept as read so it can be written back the same way; a duplicate name
        // would throw, but XML does not allow one.
        _Attributes.Add(a.Name, a.Value);
      }
      
      // Parse child nodes
      MindMapItemBase lastItem = null;
      
      foreach(XmlNode n in node.ChildNodes)
      {
        // ParseItem never returns null, so every child node, including text and comments, is kept.
        MindMapItemBase item = MindMapParser.ParseItem(n);
        
        if (item != null)
        {
          item.Parent = this;
          // Siblings are linked in document order, so the first has no previous and the last no
          // next.
          if (lastItem!=null)
          {
            item.PreviousSibling = lastItem;
            lastItem.NextSibling = item;
          }
          _Items.Add(item);
          
          // Update lastItem
          lastItem = item;
        }
      }
    }
  }
}
