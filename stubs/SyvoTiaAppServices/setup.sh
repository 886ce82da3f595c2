#!/bin/sh
# Stand-in for an application's installer: what the upgrade prompt's Yes starts.
echo "Setup started: the new version would be installed now."
