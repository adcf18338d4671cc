// Stands in for the GUI kit (EZ GUI): a listener that a control calls with each pointer event it gets.
public delegate void EZInputDelegate(ref POINTER_INFO ptr);
