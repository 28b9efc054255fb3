/*
 * Node kinds, with Unknown fixed at -1, plus two split directions.
 */
using UnityEngine;

public enum NodeType { Unknown = -1, Split = 0, Window = 1 }
public enum SplitDirection { Horizontal, Vertical }
