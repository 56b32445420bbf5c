#!/bin/bash
# Stand-in for the flip-book publisher program (see README.md). Same command line:
#   publish.sh -f"<pdf>" -o"<output folder>" -n"<name>" -c"<caption>" [-m..] [-q..]
# Writes <output>/<name>.html (a page naming the PDF and caption) and a blank cover image
# <output>/files/thumb/1.jpg, then exits with 1, the publisher's success code. A missing input
# file exits with 2 and missing parameters with 3, as the publisher does.
for arg in "$@"; do
  case "$arg" in
    -f*) pdf="${arg#-f}" ;;
    -o*) out="${arg#-o}" ;;
    -n*) name="${arg#-n}" ;;
    -c*) caption="${arg#-c}" ;;
  esac
done
[ -n "$pdf" ] && [ -n "$out" ] && [ -n "$name" ] || exit 3
[ -f "$pdf" ] || exit 2
mkdir -p "$out/files/thumb"
printf '<!DOCTYPE html>\n<html><head><meta charset="utf-8"><title>%s</title></head><body><h1>%s</h1><p>Flip book of %s</p></body></html>\n' \
  "$caption" "$caption" "$(basename "$pdf")" > "$out/$name.html"
# a 1x1 white JPEG
base64 -d > "$out/files/thumb/1.jpg" <<'JPG'
/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=
JPG
exit 1
