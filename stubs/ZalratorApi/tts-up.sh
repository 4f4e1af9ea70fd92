#!/usr/bin/env bash
# Installs what the stand-in's TTS routes run if it is missing: Debian's espeak-ng (the voices) and
# lame (the MP3 encoder).
set -e
if ! command -v espeak-ng >/dev/null || ! command -v lame >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq espeak-ng lame >/dev/null
fi
echo "TTS tools: $(command -v espeak-ng) $(command -v lame)"
