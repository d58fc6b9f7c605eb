using System.Xml;

namespace PocketFreemind
{
  public class UnknownMapItem : MindMapItemBase
  {
    protected string _Contents="";
    
    public UnknownMapItem()
    {
    }
    
    public string Contents {
      get{
        return _Contents;
      }
      set{
        _Contents=value;
      }
    }
    
    public override string ToXml()
    {
      // There is no /node so we simply append a new line at the end of then
      // contents already existing.
      return this.Contents+"\n";
    }

    public override void FromXml(XmlNode node)
    {
      // The whole element with its markup is kept, which ToXml writes back verbatim.
      this.Contents = node.OuterXml;
    }
  }
}
