/*
 * Builds an exception whose message is also passed to D.cl when made.
 */
using System;

public class CCExeption : Exception {
  public CCExeption(string msg) : base(msg) {
    D.cl(msg);
  }
}
