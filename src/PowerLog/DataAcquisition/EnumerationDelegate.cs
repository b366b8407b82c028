/*
 * Callback receiving the enumerated PIDs and an exception from one enumeration.
 */
namespace DataAcquisition;

using System;
using System.Collections.Generic;
using Interfaces;

public delegate void EnumerationDelegate(IEnumerable<IPid> pids, Exception exception);
