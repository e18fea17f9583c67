namespace Quarolia.Communication.Data
{
  /// <summary>
  /// VIKI协议范畴一些定义
  /// </summary>
  public class VikiDefine
  {
    /// <summary>
    /// 通信包的检测值
    /// </summary>
    public const int MagicValue = 0x496B4976;
    /// <summary>
    /// 协议版本1.1
    /// </summary>
    public const byte ProtocolVer_11 = 0x11;
    /// <summary>
    /// 协议版本1.2
    /// </summary>
    public const byte ProtocolVer_12 = 0x12;
    /// <summary>
    /// 当前协议版本
    /// </summary>
    public const byte ProtocolVer = ProtocolVer_12;
  }
}
