// The kinds of message the phone camera sends (the type field of a message): 0 an image, 1 a command text.
public enum DataBytes
{
    Pictrue = 0,
    String = 1
}
